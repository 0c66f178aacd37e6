namespace RCWebViewDBLibrary.Components.Audit_Log.Logging
{
    /// <summary>
    /// Builds the audit log entries of the changes of the configuration of the automatic alarm
    /// history cleanup.
    /// </summary>
    public interface IAutomaticCleanupLogBuilder : IAuditLogBuilder
    {
    }
}
