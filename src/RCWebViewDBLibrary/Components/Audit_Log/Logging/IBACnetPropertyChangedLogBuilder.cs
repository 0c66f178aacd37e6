namespace RCWebViewDBLibrary.Components.Audit_Log.Logging
{
    /// <summary>
    /// Builds the audit log entries of writes of BACnet properties.
    /// </summary>
    public interface IBACnetPropertyChangedLogBuilder : IAuditLogBuilder
    {
        /// <summary>
        /// The property of the object of the given system was written.
        /// </summary>
        void CreateAuditLog(int systemId, BACnetPropertyEntryJSON entry);
    }
}
