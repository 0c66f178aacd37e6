namespace RCWebViewDBLibrary.Components.Audit_Log.Logging
{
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
    }
}
