namespace Torrinor.BusinessDomains.AlarmHistory.Cleanup.Manual
{
    using System.Collections.Generic;

    /// <summary>
    /// Writes the manual cleanups of the alarm history to the audit log.
    /// </summary>
    public interface IManualCleanupAuditLogger
    {
        /// <summary>
        /// The reason given for the cleanup.
        /// </summary>
        void SetReason(string reason);

        /// <summary>
        /// The address the request came from and the user that made it.
        /// </summary>
        void SetRequestInfo(string sourceIp, int userId);

        /// <summary>
        /// Writes the entries of the cleanup of the systems' records older than the age in months.
        /// </summary>
        void LogCleanup(IEnumerable<int> systemIds, int purgeAge);
    }
}
