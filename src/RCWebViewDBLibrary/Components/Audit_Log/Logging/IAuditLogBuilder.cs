namespace RCWebViewDBLibrary.Components.Audit_Log.Logging
{
    /// <summary>
    /// Builds audit log entries: each action method starts a new entry, which carries the
    /// request information whether it is set before or after.
    /// </summary>
    public interface IAuditLogBuilder
    {
        /// <summary>
        /// The entry of the last action.
        /// </summary>
        LogEntry LogEntry { get; }

        /// <summary>
        /// The address the request came from and the user that made it.
        /// </summary>
        void SetRequestInfo(string sourceIp, int? managingUserId);

        /// <summary>
        /// The address the request came from, the user that made it, the user who approved it
        /// and the reason given for the change.
        /// </summary>
        void SetRequestInfo(string sourceIp, int? managingUserId, int? approvalUserId, string changeReason);
    }
}
