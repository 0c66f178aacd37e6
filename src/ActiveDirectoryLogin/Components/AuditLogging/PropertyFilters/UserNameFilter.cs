/*
 * Filters audit log events by the user name of their AuditLogUser. At each ApplyFilter call it
 * chooses between the normal path and the empty-query path, based on the stripped QueryString.
 * Whether an event has a user is judged by whether its UserId is null, and each predicate checks
 * UserId before the user name.
 */
namespace ActiveDirectoryLogin.Components.AuditLogging.PropertyFilters
{
    using RCWebViewDBLibrary.Models;
    using System.Linq;

    public class UserNameFilter : PropertyFilter
    {
        internal UserNameFilter(string queryString)
            : base(queryString)
        {
        }

        public override IQueryable<AuditLogEvent> ApplyFilter(IQueryable<AuditLogEvent> logEntries)
        {
            IQueryable<AuditLogEvent> filteredLogEntries;

            if (!string.IsNullOrEmpty(QueryString))
            {
                filteredLogEntries = Filter(logEntries);
            }
            else
            {
                filteredLogEntries = FilterWithEmptyQuery(logEntries);
            }
            return filteredLogEntries;
        }

        private IQueryable<AuditLogEvent> Filter(IQueryable<AuditLogEvent> logEntries)
        {
            // Exclude modes also keep events with no user, besides those whose name fails the
            // test; Contains and exact match keep only events that have a user.
            switch(MatchType)
            {
                case PropertyFilter.FilterType.FilterMatchExactExclude:
                    logEntries = logEntries.Where(logEntry => logEntry.UserId == null || logEntry.AuditLogUser.UserName.Equals(QueryString) == false);
                    break;

                case PropertyFilter.FilterType.FilterMatchExclude:
                    logEntries = logEntries.Where(logEntry => logEntry.UserId == null || logEntry.AuditLogUser.UserName.Contains(QueryString) == false);
                    break;

                case PropertyFilter.FilterType.FilterMatchContains:
                    logEntries = logEntries.Where(logEntry => logEntry.UserId != null && logEntry.AuditLogUser.UserName.Contains(QueryString));
                    break;

                default:
                    logEntries = logEntries.Where(logEntry => logEntry.UserId != null && logEntry.AuditLogUser.UserName.Equals(QueryString));
                    break;
            }

            return logEntries;
        }

        private IQueryable<AuditLogEvent> FilterWithEmptyQuery(IQueryable<AuditLogEvent> logEntries)
        {
            // With no query text the user name is ignored: exclude modes keep events with a user
            // and the other modes keep events without one, so for example a bare '!' returns every
            // event that has a UserId.
            if(MatchType == PropertyFilter.FilterType.FilterMatchExactExclude
                || MatchType == PropertyFilter.FilterType.FilterMatchExclude)
            {
                return logEntries.Where(logEntry => logEntry.UserId != null);
            }           
            return logEntries.Where(logEntry => logEntry.UserId == null);            
        }
    }
}
