/*
 * Filters audit log events by IP address, using a predicate built once in the constructor and
 * reused by ApplyFilter. Non-empty queries are lower-cased here and compared against the
 * lower-cased stored address, so matching ignores case. Empty queries compare the address with the
 * empty string instead.
 */
namespace ActiveDirectoryLogin.Components.AuditLogging.PropertyFilters
{
    using System;
    using System.Linq;
    using System.Linq.Expressions;
    using RCWebViewDBLibrary.Models;

    public class IPAddressFilter : PropertyFilter
    {
        private Expression<Func<AuditLogEvent, bool>> searchPredicate;
        internal IPAddressFilter(string queryString)
            : base(queryString)
        {
            if(string.IsNullOrEmpty(QueryString))
            {
                BuildSearchPredicateForEmptyQuery();
            }
            else
            {
                // Must happen before BuildSearchPredicate, because the predicates read QueryString
                // when the query runs and compare it to ToLower() of the address; for example
                // '!FE80::1' becomes 'fe80::1' in exact exclude mode.
                QueryString = QueryString.ToLower();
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
                    searchPredicate = logEvent => logEvent.IPAddress.ToLower() != QueryString;
                    break;

                case PropertyFilter.FilterType.FilterMatchExclude:
                    // Exclude keeps events with no address as well as those whose address lacks
                    // the text; Contains and exact match below drop events with no address.
                    searchPredicate = logEvent => logEvent.IPAddress == null || (logEvent.IPAddress.ToLower().Contains(QueryString) == false);
                    break;

                case PropertyFilter.FilterType.FilterMatchContains:
                    searchPredicate = logEvent => (logEvent.IPAddress != null) && (logEvent.IPAddress.ToLower().Contains(QueryString));
                    break;

                default:
                    searchPredicate = logEvent => (logEvent.IPAddress != null) && (logEvent.IPAddress.ToLower() == QueryString);
                    break;
            }
        }

        private void BuildSearchPredicateForEmptyQuery()
        {
            if(MatchType == FilterType.FilterMatchExclude
                || MatchType == FilterType.FilterMatchExactExclude)
            {
                searchPredicate = logEvent => logEvent.IPAddress != string.Empty;
            }
            else
            {
                searchPredicate = logEvent => logEvent.IPAddress == string.Empty;
            }         
        }
    }
}
