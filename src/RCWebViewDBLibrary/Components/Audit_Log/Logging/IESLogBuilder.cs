namespace RCWebViewDBLibrary.Components.Audit_Log.Logging
{
    /// <summary>
    /// Builds the audit log entries of changes of the events of enterprise schedules.
    /// </summary>
    public interface IESLogBuilder : IAuditLogBuilder
    {
        void EnterpriseScheduleUpdated(int enterpriseScheduleId, string changeReason);
    }
}
