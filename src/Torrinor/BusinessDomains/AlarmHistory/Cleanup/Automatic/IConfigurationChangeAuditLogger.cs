namespace Torrinor.BusinessDomains.AlarmHistory.Cleanup.Automatic
{
    /// <summary>
    /// Writes the changes of the configuration of the automatic alarm history cleanup to the audit
    /// log.
    /// </summary>
    public interface IConfigurationChangeAuditLogger
    {
        /// <summary>
        /// The reason given for the change.
        /// </summary>
        void SetReason(string reason);

        /// <summary>
        /// The address the request came from and the user that made it.
        /// </summary>
        void SetRequestInfo(string sourceIp, int userId);

        /// <summary>
        /// Writes the entry of the configuration saved.
        /// </summary>
        void LogConfigurationChange(IAutomaticCleanupConfiguration configuration);
    }
}
