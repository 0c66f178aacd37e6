/*
 * Filters audit log events by the user name of their approval user. A non-empty query is matched
 * according to MatchType: the exclude types keep events that have no approval user, and the
 * include types require one. An empty query only tests whether an approval user is present.
 */
using RCWebViewDBLibrary.Database_Accessors;
using RCWebViewDBLibrary.Models;
using System.Linq;

namespace ActiveDirectoryLogin.Components.AuditLogging.PropertyFilters {
    public class ApprovalUserFilter : PropertyFilter {
		internal ApprovalUserFilter(string queryString) : base(queryString) { }

        public override IQueryable<AuditLogEvent> ApplyFilter(IQueryable<AuditLogEvent> logEntries) {
            if (!string.IsNullOrEmpty(QueryString))
                return Filter(logEntries);
            return FilterWithEmptyQuery(logEntries);
        }

        private IQueryable<AuditLogEvent> Filter(IQueryable<AuditLogEvent> logEntries) {
            switch (MatchType) {
                case FilterType.FilterMatchExactExclude:
                    // An event without an approval user cannot match the name, so the exclude
                    // filters keep it.
                    logEntries = logEntries.Where(logEntry => logEntry.ApprovalUser == null || logEntry.AuditLogApprovalUser.UserName.Equals(QueryString) == false);
                    break;
                case FilterType.FilterMatchExclude:
                    logEntries = logEntries.Where(logEntry => logEntry.ApprovalUser == null || logEntry.AuditLogApprovalUser.UserName.Contains(QueryString) == false);
                    break;
                case FilterType.FilterMatchContains:
                    logEntries = logEntries.Where(logEntry => logEntry.ApprovalUser != null && logEntry.AuditLogApprovalUser.UserName.Contains(QueryString));
                    break;
                // Any other MatchType, exact match included, compares the whole user name.
                default: // search equals;
                    logEntries = logEntries.Where(logEntry => logEntry.ApprovalUser != null && logEntry.AuditLogApprovalUser.UserName.Equals(QueryString));
                    break;
            }
            return logEntries;
        }

        private IQueryable<AuditLogEvent> FilterWithEmptyQuery(IQueryable<AuditLogEvent> logEntries) {
            // With no name to compare, the exclude types keep events that have an approval user,
            // and every other type keeps events that have none.
            if (MatchType == FilterType.FilterMatchExactExclude
                || MatchType == FilterType.FilterMatchExclude)
                return logEntries.Where(logEntry => logEntry.ApprovalUser != null);
            return logEntries.Where(logEntry => logEntry.ApprovalUser == null);
        }
    }
}
