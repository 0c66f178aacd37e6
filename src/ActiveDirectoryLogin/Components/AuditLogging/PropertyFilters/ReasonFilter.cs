/*
 * Filters audit log events by their Reason text, using a predicate chosen once in the constructor
 * and applied unchanged by ApplyFilter. Non-empty queries pick a predicate for each match mode.
 * Empty queries, including a bare '!' or '*', match only on whether a reason is present at all.
 */
namespace ActiveDirectoryLogin.Components.AuditLogging.PropertyFilters
{
    using System;
    using System.Linq;
    using System.Linq.Expressions;
    using RCWebViewDBLibrary.Models;

    public class ReasonFilter : PropertyFilter
    {
        /// <summary>
        /// An expression tree rather than a delegate, so Where stays a composable IQueryable call;
        /// it reads QueryString from the filter instance when evaluated.
        /// </summary>
        private Expression<Func<AuditLogEvent, bool>> searchPredicate;
        internal ReasonFilter(string queryString)
            : base(queryString)
        {
            if(string.IsNullOrEmpty(QueryString))
            {
                BuildSearchPredicateForEmptyQuery();
            }
            else
            {
                BuildSearchPredicate();
            }
        }

        public override IQueryable<AuditLogEvent> ApplyFilter(IQueryable<AuditLogEvent> logEntries)
        {
            return logEntries.Where(searchPredicate);
        }

        private void BuildSearchPredicate()
        {
            switch(MatchType)
            {
                case PropertyFilter.FilterType.FilterMatchExactExclude:
                    searchPredicate = BuildNonEmptyExactExcludePredicate();
                    break;

                case PropertyFilter.FilterType.FilterMatchExclude:
                    // Exclude keeps events with no reason as well as those whose reason lacks the
                    // text; Contains and exact match drop events with no reason.
                    searchPredicate = logEvent => logEvent.Reason == null || (logEvent.Reason.Contains(QueryString) == false);
                    break;

                case PropertyFilter.FilterType.FilterMatchContains:
                    searchPredicate = logEvent => logEvent.Reason != null && (logEvent.Reason.Contains(QueryString));
                    break;

                default:
                    searchPredicate = logEvent => logEvent.Reason != null && (logEvent.Reason == QueryString);
                    break;
            }
        }

        private Expression<Func<AuditLogEvent, bool>> BuildNonEmptyExactExcludePredicate()
        {
            // Needed to support exact match query with a null statement
            return logEvent => logEvent.Reason != QueryString || logEvent.Reason == null || logEvent.Reason == string.Empty;
        }

        private void BuildSearchPredicateForEmptyQuery()
        {
            // For example, '!' strips to an empty query in exact exclude mode and keeps only
            // events with some reason text, while '' keeps events whose reason is null or empty.
            if(MatchType == PropertyFilter.FilterType.FilterMatchExclude
                || MatchType == PropertyFilter.FilterType.FilterMatchExactExclude)
            {
                searchPredicate = logEvent => logEvent.Reason != null && logEvent.Reason != string.Empty;
            }
            else
            {
                searchPredicate = logEvent => logEvent.Reason == null || logEvent.Reason == string.Empty;
            }         
        }
    }
}
