namespace Torrinor.DataPersistence.AlarmHistory
{
    using RCWebViewDBLibrary.Components.Audit_Log.Logging;
    using Torrinor.BusinessDomains.AlarmHistory.Cleanup;
    using Torrinor.BusinessDomains.AlarmHistory.Cleanup.Automatic;

    /// <summary>
    /// Writes the changes of the configuration of the automatic alarm history cleanup to the audit
    /// log, with the entries the log builder makes.
    /// </summary>
    public class ConfigurationChangeAuditLogger : IConfigurationChangeAuditLogger
    {
        private readonly IAuditLogger auditLogger;

        private readonly IAutomaticCleanupLogBuilder logBuilder;

        private string reason;

        private string sourceIp;

        private int userId;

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

        public void SetReason(string reason)
        {
            this.reason = reason;
        }

        public void SetRequestInfo(string sourceIp, int userId)
        {
            this.sourceIp = sourceIp;
            this.userId = userId;
        }

        public void LogConfigurationChange(IAutomaticCleanupConfiguration configuration)
        {
            this.logBuilder.SetRequestInfo(this.sourceIp, this.userId, null, this.reason);
            this.logBuilder.ConfigurationUpdated(configuration.SiteId, configuration.Enabled, configuration.PurgeAgeMonths, configuration.PurgeTime24h);
            this.auditLogger.Log(this.logBuilder.LogEntry);
        }
    }
}
