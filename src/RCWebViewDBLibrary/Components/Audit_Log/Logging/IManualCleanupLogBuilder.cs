namespace RCWebViewDBLibrary.Components.Audit_Log.Logging
{
    /// <summary>
    /// Builds the audit log entries of the manual cleanups of the alarm history.
    /// </summary>
    public interface IManualCleanupLogBuilder : IAuditLogBuilder
    {
    }
}
