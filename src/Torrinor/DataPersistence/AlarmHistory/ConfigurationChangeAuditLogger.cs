namespace Torrinor.DataPersistence.AlarmHistory
{
    using RCWebViewDBLibrary.Components.Audit_Log.Logging;
    using Torrinor.BusinessDomains.AlarmHistory.Cleanup.Automatic;

    /// <summary>
    /// Writes the changes of the configuration of the automatic alarm history cleanup to the audit
    /// log, with the entries the log builder makes.
    /// </summary>
    public class ConfigurationChangeAuditLogger : IConfigurationChangeAuditLogger
    {
        private readonly IAuditLogger auditLogger;

        private readonly IAutomaticCleanupLogBuilder logBuilder;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigurationChangeAuditLogger"/> class.
        /// </summary>
        /// <param name="auditLogger">
        /// Writes the entries to the audit log.
        /// </param>
        /// <param name="logBuilder">
        /// Builds the entries of the configuration changes.
        /// </param>
        public ConfigurationChangeAuditLogger(IAuditLogger auditLogger, IAutomaticCleanupLogBuilder logBuilder)
        {
            this.auditLogger = auditLogger;
            this.logBuilder = logBuilder;
        }
    }
}
