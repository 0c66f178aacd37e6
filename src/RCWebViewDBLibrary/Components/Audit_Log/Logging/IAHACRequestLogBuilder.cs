namespace RCWebViewDBLibrary.Components.Audit_Log.Logging
{
    /// <summary>
    /// Builds the audit log entries of the answers to after-hours requests.
    /// </summary>
    public interface IAHACRequestLogBuilder : IAuditLogBuilder
    {
        void RequestUpdated(int scheduleId, int status, string rejectReason);
    }
}
