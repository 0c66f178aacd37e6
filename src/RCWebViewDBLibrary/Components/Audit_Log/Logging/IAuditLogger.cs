namespace RCWebViewDBLibrary.Components.Audit_Log.Logging
{
    /// <summary>
    /// Writes entries to the audit log.
    /// </summary>
    public interface IAuditLogger
    {
        /// <summary>
        /// Writes the entry as one audit log event.
        /// </summary>
        void Log(LogEntry entry);
    }
}
