namespace Torrinor.WebView.Core.Legacy.EnterpriseSchedules.Logging
{
    using RCWebViewDBLibrary.Components.Audit_Log.Logging;
    using RCWebViewDBLibrary.Components.AuditLogging;
    using RCWebViewDBLibrary.Database_Accessors;

    /// <summary>
    /// Builds the audit log entries of changes of the events of enterprise schedules. The object
    /// of an entry is the enterprise schedule ("EnterpriseSchedule" and its id) on its site.
    /// </summary>
    public class ESLogBuilder : AuditLogBuilder, IESLogBuilder
    {
        public ESLogBuilder(IDatabaseAccessor databaseAccessor)
            : base(databaseAccessor)
        {
        }

        public void EnterpriseScheduleUpdated(int enterpriseScheduleId, string changeReason)
        {
            LogEntry entry = this.StartEntry((int)ActionReference.EnterpriseScheduleEventsUpdated);
            entry.SiteId = LegacyDataAccessor.GetEnterpriseSchedule(enterpriseScheduleId)?.SiteId ?? 0;
            entry.Mnemonic = "EnterpriseSchedule" + enterpriseScheduleId;
            entry.PointName = LegacyDataAccessor.GetEnterpriseSchedule(enterpriseScheduleId)?.Name ?? string.Empty;
            entry.Reason = string.IsNullOrEmpty(changeReason) ? entry.Reason : changeReason;
        }
    }
}
