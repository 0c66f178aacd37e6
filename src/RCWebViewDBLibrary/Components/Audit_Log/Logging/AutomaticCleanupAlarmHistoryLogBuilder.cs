namespace RCWebViewDBLibrary.Components.Audit_Log.Logging
{
    using RCWebViewDBLibrary.Components.AuditLogging;
    using RCWebViewDBLibrary.Database_Accessors;

    /// <summary>
    /// Builds the audit log entries of the changes of the configuration of the automatic alarm
    /// history cleanup.
    /// </summary>
    public class AutomaticCleanupAlarmHistoryLogBuilder : AuditLogBuilder, IAutomaticCleanupLogBuilder
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AutomaticCleanupAlarmHistoryLogBuilder"/> class.
        /// </summary>
        /// <param name="databaseAccessor">
        /// The accessor of the main database; the caller owns it.
        /// </param>
        public AutomaticCleanupAlarmHistoryLogBuilder(IDatabaseAccessor databaseAccessor)
            : base(databaseAccessor)
        {
        }

        /// <summary>
        /// The site's configuration was saved; the entry belongs to the site.
        /// </summary>
        public void ConfigurationUpdated(int siteId, bool enabled, int? purgeAgeMonths, string purgeTime24h)
        {
            LogEntry entry = this.StartEntry((int)ActionReference.AlarmHistoryCleanupConfigurationUpdated);
            entry.SiteId = siteId;
            entry.Message = enabled
                ? $"Automatic alarm history cleanup enabled: records older than {purgeAgeMonths} months deleted daily at {purgeTime24h}"
                : "Automatic alarm history cleanup disabled";
        }
    }
}
