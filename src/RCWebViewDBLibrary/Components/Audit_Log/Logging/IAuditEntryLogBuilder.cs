namespace RCWebViewDBLibrary.Components.Audit_Log.Logging
{
    /// <summary>
    /// Builds the audit log entries that clients send.
    /// </summary>
    public interface IAuditEntryLogBuilder : IAuditLogBuilder
    {
        /// <summary>
        /// The entry the client sent, on the object of the given system.
        /// </summary>
        void CreateAuditLog(int systemId, IAuditEntryJSON entry);

        /// <summary>
        /// The address the request came from and the name and site of the user that made it,
        /// for a user that has no known account.
        /// </summary>
        void SetRequestInfo(string sourceIp, string userName, int? siteId);
    }
}
