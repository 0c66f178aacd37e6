namespace Torrinor.DataPersistence.AlarmHistory
{
    using System.Collections.Generic;
    using RCWebViewDBLibrary.Components.Audit_Log.Logging;
    using Torrinor.BusinessDomains.AlarmHistory.Cleanup.Manual;

    /// <summary>
    /// Writes the manual cleanups of the alarm history to the audit log, with the entries the log
    /// builder makes.
    /// </summary>
    public class ManualCleanupAuditLogger : IManualCleanupAuditLogger
    {
        private readonly IAuditLogger auditLogger;

        private readonly IManualCleanupLogBuilder logBuilder;

        private string reason;

        private string sourceIp;

        private int userId;

        /// <summary>
        /// Initializes a new instance of the <see cref="ManualCleanupAuditLogger"/> class.
        /// </summary>
        /// <param name="auditLogger">
        /// Writes the entries to the audit log.
        /// </param>
        /// <param name="logBuilder">
        /// Builds the entries of the manual cleanups.
        /// </param>
        public ManualCleanupAuditLogger(IAuditLogger auditLogger, IManualCleanupLogBuilder logBuilder)
        {
            this.auditLogger = auditLogger;
            this.logBuilder = logBuilder;
        }

        public void SetReason(string reason)
        {
            this.reason = reason;
        }

        public void SetRequestInfo(string sourceIp, int userId)
        {
            this.sourceIp = sourceIp;
            this.userId = userId;
        }

        /// <summary>
        /// Writes one entry for each system.
        /// </summary>
        public void LogCleanup(IEnumerable<int> systemIds, int purgeAge)
        {
            this.logBuilder.SetRequestInfo(this.sourceIp, this.userId, null, this.reason);
            foreach (int systemId in systemIds)
            {
                this.logBuilder.CleanedUp(systemId, purgeAge);
                this.auditLogger.Log(this.logBuilder.LogEntry);
            }
        }
    }
}
