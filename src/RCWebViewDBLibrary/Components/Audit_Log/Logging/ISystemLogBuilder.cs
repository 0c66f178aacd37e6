namespace RCWebViewDBLibrary.Components.Audit_Log.Logging
{
    /// <summary>
    /// Builds the audit log entries of changes of systems.
    /// </summary>
    public interface ISystemLogBuilder : IAuditLogBuilder
    {
        /// <summary>
        /// The system was added.
        /// </summary>
        void Added(int systemId);

        /// <summary>
        /// The system was changed.
        /// </summary>
        void Updated(int systemId);

        /// <summary>
        /// The system was deleted.
        /// </summary>
        void Deleted(int siteId, int systemId, string systemName);
    }
}
