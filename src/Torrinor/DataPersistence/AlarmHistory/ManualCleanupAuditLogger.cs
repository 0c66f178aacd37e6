namespace Torrinor.DataPersistence.AlarmHistory
{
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
    }
}
