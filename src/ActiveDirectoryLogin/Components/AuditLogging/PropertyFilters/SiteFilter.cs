/*
 * Restricts audit log events to those whose AuditLogMnemonic belongs to the given site id; it is
 * the site scope used when no point name is searched.
 */
namespace ActiveDirectoryLogin.Components.AuditLogging.PropertyFilters
{
    using RCWebViewDBLibrary.Models;
    using System.Linq;
    internal class SiteFilter : IAuditFilterProvider
    {
        private readonly int siteId;
        internal SiteFilter(int siteId)
        {
            this.siteId = siteId;
        }
        public IQueryable<AuditLogEvent> ApplyFilter(IQueryable<AuditLogEvent> logEntries)
        {
            return logEntries.Where(logEntry => logEntry.AuditLogMnemonic.SiteId == siteId);
        }
    }
}
