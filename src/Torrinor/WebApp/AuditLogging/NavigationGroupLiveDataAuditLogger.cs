/*
 * Records values written to system objects from navigation groups in the audit log. Each public
 * method first has the shared log builder describe the change, then Log adds the request's
 * address, user and reason to that entry and writes it.
 */
namespace Torrinor.WebApp.AuditLogging
{
    using System.Collections.Generic;
    using RCWebViewDBLibrary.Components.Audit_Log.Logging;
    using Torrinor.BusinessDomains.AuditLogging;
    using Torrinor.BusinessDomains.SystemObjectProperties;

    /// <summary>
    /// Writes the values written to system objects from navigation groups to the audit log, for
    /// the user and address of the current request and with the reason given.
    /// </summary>
    public class NavigationGroupLiveDataAuditLogger : INavigationGroupLiveDataAuditLogger
    {
        private readonly IAuditLogger auditLogger;
        private readonly INavigationGroupLiveDataLogBuilder logBuilder;
        private readonly IAuditLoggingContext auditLoggingContext;

        public NavigationGroupLiveDataAuditLogger(IAuditLogger auditLogger, INavigationGroupLiveDataLogBuilder logBuilder, IAuditLoggingContext auditLoggingContext)
        {
            this.auditLogger = auditLogger;
            this.logBuilder = logBuilder;
            this.auditLoggingContext = auditLoggingContext;
        }

        public void ValueWritten(int systemId, string mnemonic, ISystemObjectUpdateValues values, string reason)
        {
            this.logBuilder.ValueWritten(systemId, mnemonic, values);
            // This must follow the builder call above, because Log completes and writes the entry
            // that call built.
            this.Log(reason);
        }

        public void PrioritiesRelinquished(int systemId, string mnemonic, IEnumerable<byte> priorities, string reason)
        {
            this.logBuilder.PrioritiesRelinquished(systemId, mnemonic, priorities);
            this.Log(reason);
        }

        private void Log(string reason)
        {
            int userId = this.auditLoggingContext.UserId;
            // A user id of 0 is passed as null, so the entry then names no user; the third
            // argument is always null.
            this.logBuilder.SetRequestInfo(this.auditLoggingContext.IPAddress, userId == 0 ? (int?)null : userId, null, reason);
            // This writes the builder's current LogEntry, the one built by the caller's preceding
            // builder call.
            this.auditLogger.Log(this.logBuilder.LogEntry);
        }
    }
}
