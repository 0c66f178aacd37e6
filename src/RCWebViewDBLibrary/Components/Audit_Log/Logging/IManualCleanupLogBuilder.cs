namespace RCWebViewDBLibrary.Components.Audit_Log.Logging
{
    /// <summary>
    /// Builds the audit log entries of the manual cleanups of the alarm history.
    /// </summary>
    public interface IManualCleanupLogBuilder : IAuditLogBuilder
    {
        /// <summary>
        /// The address the request came from, the user that made it, and the user that approved
        /// the change with the reason given for it.
        /// </summary>
        void SetRequestInfo(string sourceIp, int? managingUserId, int? approvalUserId, string changeReason);

        /// <summary>
        /// The system's records older than the age in months are deleted.
        /// </summary>
        void CleanedUp(int systemId, int purgeAgeMonths);
    }
}
