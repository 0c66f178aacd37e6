namespace RCWebViewDBLibrary.Components.Audit_Log.Logging
{
    /// <summary>
    /// Builds the audit log entries of changes of points.
    /// </summary>
    public interface IPointChangedLogBuilder : IAuditLogBuilder
    {
        /// <summary>
        /// The point of the given system was changed.
        /// </summary>
        void CreateAuditLog(int systemId, PointChangedEntryJSON entry);
    }
}
