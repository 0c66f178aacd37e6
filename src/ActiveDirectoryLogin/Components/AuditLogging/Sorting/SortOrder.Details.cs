/*
 * Orders audit log entries by their readable details text, ascending or descending, using the text
 * DetailsText builds from the reference map's template and the stored message; entries with equal
 * text fall back to time order.
 */
namespace ActiveDirectoryLogin.Components.AuditLogging.Sorting
{
    using System.Linq;

    using RCWebViewDBLibrary.Components.Audit_Log;
    using RCWebViewDBLibrary.Database_Accessors.AuditLogging;
    using RCWebViewDBLibrary.Models;

    public partial class SortOrder
    {
        /// <summary>
        /// By the text of the details (the template filled with the stored message), then oldest
        /// first; runs in memory.
        /// </summary>
        private IQueryable<AuditLogEvent> SortByDetails(IQueryable<AuditLogEvent> logEntries, DetailsReferenceMap detailsReferenceMap)
        {
            return logEntries.OrderBy(logEntry => DetailsText(logEntry, detailsReferenceMap)).ThenBy(logEntry => logEntry.TimeStamp);
        }

        /// <summary>
        /// Only the details text is reversed; entries with the same text still run oldest first.
        /// </summary>
        private IQueryable<AuditLogEvent> SortByDetailsDescending(IQueryable<AuditLogEvent> logEntries, DetailsReferenceMap detailsReferenceMap)
        {
            return logEntries.OrderByDescending(logEntry => DetailsText(logEntry, detailsReferenceMap)).ThenBy(logEntry => logEntry.TimeStamp);
        }

        private static string DetailsText(AuditLogEvent logEntry, DetailsReferenceMap detailsReferenceMap)
        {
            AuditLogDetail details = logEntry.AuditLogDetail;
            // An entry without details sorts as empty text, so it comes first ascending and last
            // descending.
            if (details == null)
            {
                return string.Empty;
            }

            string template = detailsReferenceMap.Lookup((DetailsReference)details.DefinedReference);
            // A template such as "Set to {0}" with message "5" gives "Set to 5"; a template
            // without "{0}" gets the message appended.
            return template.Contains("{0}") ? string.Format(template, details.Message) : template + details.Message;
        }
    }
}
