/*
 * Filters audit log events by the name of the AuditLogSystem linked through their
 * AuditLogMnemonic, using a predicate fixed in the constructor. Non-empty queries check for a
 * missing AuditLogSystem navigation before reading SystemName. The empty-query case tests the
 * nullable SystemId key instead.
 */
namespace ActiveDirectoryLogin.Components.AuditLogging.PropertyFilters
{
    using System;
    using System.Linq;
    using System.Linq.Expressions;
    using RCWebViewDBLibrary.Models;

    public class SystemFilter : PropertyFilter
    {
        private Expression<Func<AuditLogEvent, bool>> searchPredicate;
        internal SystemFilter(string queryString)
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
                // Both exclude modes keep events with no linked system, so excluding a name never
                // hides unassigned events.
                case FilterType.FilterMatchExactExclude:
                    searchPredicate = logEvent => logEvent.AuditLogMnemonic.AuditLogSystem == null 
                        || logEvent.AuditLogMnemonic.AuditLogSystem.SystemName != QueryString;
                    break;

                case FilterType.FilterMatchExclude:
                    searchPredicate = logEvent => logEvent.AuditLogMnemonic.AuditLogSystem == null
                        || logEvent.AuditLogMnemonic.AuditLogSystem.SystemName.Contains(QueryString) == false;
                    break;

                // Contains and exact match require a linked system, so events without one never
                // match a named search.
                case FilterType.FilterMatchContains:
                    searchPredicate = logEvent => logEvent.AuditLogMnemonic.AuditLogSystem != null 
                        && logEvent.AuditLogMnemonic.AuditLogSystem.SystemName.Contains(QueryString);
                    break;    

                default:
                    searchPredicate = logEvent => logEvent.AuditLogMnemonic.AuditLogSystem != null
                        && logEvent.AuditLogMnemonic.AuditLogSystem.SystemName == QueryString;
                    break;
            }
        }

        private void BuildSearchPredicateForEmptyQuery()
        {
            // A bare '*' also ends up here: it parses to FilterMatchContains with empty text, so
            // it takes the else branch and matches events with no system or an empty system name,
            // not every event.
            if(MatchType == FilterType.FilterMatchExclude
                || MatchType == FilterType.FilterMatchExactExclude)
            {
                // Exclude with no text keeps only events that have a SystemId and a non-null,
                // non-empty system name.
                searchPredicate = logEvent => logEvent.AuditLogMnemonic.SystemId.HasValue
                                        && (logEvent.AuditLogMnemonic.AuditLogSystem.SystemName != null 
                                        && logEvent.AuditLogMnemonic.AuditLogSystem.SystemName != string.Empty);
            }
            else
            {
                searchPredicate = logEvent => logEvent.AuditLogMnemonic.SystemId == null 
                                        || (logEvent.AuditLogMnemonic.AuditLogSystem.SystemName == null
                                        || logEvent.AuditLogMnemonic.AuditLogSystem.SystemName == string.Empty);
            }         
        }
    }
}
