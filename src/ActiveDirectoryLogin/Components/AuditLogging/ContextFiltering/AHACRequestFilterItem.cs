/*
 * Keeps only audit events whose ActionReference equals 100, and recognises filter query strings
 * starting with the "#AHACRequests" tag.
 */
using RCWebViewDBLibrary.Models;
using System.Linq;

namespace ActiveDirectoryLogin.Components.AuditLogging.ContextFiltering
{
    public class AHACRequestFilterItem : IAuditFilterProvider
    {
        public IQueryable<AuditLogEvent> ApplyFilter(IQueryable<AuditLogEvent> logEntries)
        {
            return logEntries.Where(logEntry => logEntry.ActionReference == 100);
        }

        internal static bool IsAHACRequestFilter(string filterQuery)
        {
            // This is a case-sensitive, culture-aware prefix test, and a null filterQuery throws.
            return filterQuery.StartsWith("#AHACRequests");
        }
    }
}
