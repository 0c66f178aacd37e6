namespace Torrinor.WebView.Core.Legacy.EnterpriseSchedules.Logging
{
    using RCWebViewDBLibrary.Components.Audit_Log.Logging;

    /// <summary>
    /// Builds the audit log entries of the administration of enterprise schedules.
    /// </summary>
    public interface IESAdminLogBuilder : IAuditLogBuilder
    {
        void Added(int enterpriseScheduleId);

        void PropertiesUpdated(int enterpriseScheduleId);

        void ScheduleTreeUpdated(int enterpriseScheduleId, string changeReason);

        /// <summary>
        /// The enterprise schedule was deleted; its row is gone, so its site and name are given.
        /// </summary>
        void Deleted(int siteId, int enterpriseScheduleId, string name);
    }
}
