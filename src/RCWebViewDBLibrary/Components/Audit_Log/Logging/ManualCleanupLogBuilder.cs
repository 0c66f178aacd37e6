namespace RCWebViewDBLibrary.Components.Audit_Log.Logging
{
    using System.Linq;
    using RCWebViewDBLibrary.Components.AuditLogging;
    using RCWebViewDBLibrary.Database_Accessors;
    using RCWebViewDBLibrary.Models;

    /// <summary>
    /// Builds the audit log entries of the manual cleanups of the alarm history.
    /// </summary>
    public class ManualCleanupLogBuilder : AuditLogBuilder, IManualCleanupLogBuilder
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ManualCleanupLogBuilder"/> class.
        /// </summary>
        /// <param name="databaseAccessor">
        /// The accessor of the main database; the caller owns it.
        /// </param>
        public ManualCleanupLogBuilder(IDatabaseAccessor databaseAccessor)
            : base(databaseAccessor)
        {
        }

        /// <summary>
        /// The system's records older than the age in months are deleted; the entry belongs to
        /// the system and its site.
        /// </summary>
        public void CleanedUp(int systemId, int purgeAgeMonths)
        {
            LogEntry entry = this.StartEntry((int)ActionReference.AlarmHistoryCleanedUp);
            entry.SystemId = systemId;
            entry.SiteId = this.DatabaseAccessor.GetTable<Systems>().Where(system => system.Id == systemId).Select(system => system.SiteId).FirstOrDefault();
            entry.Message = $"Alarm history records older than {purgeAgeMonths} months deleted";
        }
    }
}
