/*
 * Narrows audit log events by their ActionReference. The query text is turned into a list of
 * action reference numbers once, at construction, and then only events whose reference is in that
 * list are kept. The base class has already stripped the '!' and '*' prefixes, and MatchType picks
 * which ActionReferenceMap method builds the list. When there is no list, the result depends only
 * on whether the filter is an exclude filter.
 */
namespace ActiveDirectoryLogin.Components.AuditLogging.PropertyFilters
{
    using System.Collections.Generic;
    using RCWebViewDBLibrary.Components.Audit_Log;
    using System.Linq;
    using RCWebViewDBLibrary.Models;
    using System;
    using System.Linq.Expressions;

    public class ActionFilter : PropertyFilter
    {
        /// <summary>
        /// Stays null when the query is null or empty; otherwise it holds whatever the chosen map
        /// method returns, which may be nothing.
        /// </summary>
        private IEnumerable<int> searchList;
        internal ActionFilter(string queryString)
            : base(queryString)
        {
            if(string.IsNullOrEmpty(QueryString) == false)
            {
                BuildSearchList();
            }
        }

        public override IQueryable<AuditLogEvent> ApplyFilter(IQueryable<AuditLogEvent> logEntries)
        {
            // Starts empty, so an include filter with no list matches nothing, while an exclude
            // filter with no list passes every event through unchanged.
            IQueryable<AuditLogEvent> filteredLogEntries = new List<AuditLogEvent>().AsQueryable();
            if(searchList != null && searchList.Any())
            {
                filteredLogEntries = ApplySearchList(logEntries);
            }
            else if (MatchType == FilterType.FilterMatchExclude || MatchType == FilterType.FilterMatchExactExclude)
            {
                filteredLogEntries = logEntries;
            }

            return filteredLogEntries;
        }

        private IQueryable<AuditLogEvent> ApplySearchList(IQueryable<AuditLogEvent> logEntries)
        {
            return logEntries.Where(logEntry => searchList.Contains(logEntry.ActionReference));
        }

        private void BuildSearchList()
        {
            switch(MatchType)
            {
                case FilterType.FilterMatchExactExclude:
                    searchList = new ActionReferenceMap().MessageDoesNotEqual(QueryString);
                    break;

                case FilterType.FilterMatchExclude:
                    searchList = new ActionReferenceMap().MessageDoesNotContain(QueryString);
                    break;

                case var check when (FilterType.FilterMatchContains == check):
                    searchList = new ActionReferenceMap().MessageContains(QueryString);
                    break;

                default:
                    searchList = new ActionReferenceMap().MessageEquals(QueryString);
                    break;
            }
        }
    }
}
