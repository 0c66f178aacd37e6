namespace RCWebViewDBLibrary.Components.Audit_Log.Logging
{
    /// <summary>
    /// Builds the audit log entries of the changes of the configuration of the automatic alarm
    /// history cleanup.
    /// </summary>
    public interface IAutomaticCleanupLogBuilder : IAuditLogBuilder
    {
        /// <summary>
        /// The address the request came from, the user that made it, and the user that approved
        /// the change with the reason given for it.
        /// </summary>
        void SetRequestInfo(string sourceIp, int? managingUserId, int? approvalUserId, string changeReason);

        /// <summary>
        /// The site's configuration was saved.
        /// </summary>
        void ConfigurationUpdated(int siteId, bool enabled, int? purgeAgeMonths, string purgeTime24h);
    }
}
