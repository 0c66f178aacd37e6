namespace Torrinor.BusinessDomains.AlarmHistory
{
    using System;
    using System.Collections.Generic;
    using Torrinor.BusinessDomains.AlarmHistory.Cleanup;

    /// <summary>
    /// Reads and cleans up the alarm history of the systems and the configuration of its automatic
    /// cleanup.
    /// </summary>
    public interface IAlarmHistoryDataAccessor
    {
        IHistorySize GetHistorySize();

        /// <summary>
        /// The site's configuration of the automatic cleanup, or null when it has none.
        /// </summary>
        IAutomaticCleanupConfiguration GetAutomaticCleanupConfiguration(int siteId);

        void SaveAutomaticCleanupConfiguration(IAutomaticCleanupConfiguration configuration);

        /// <summary>
        /// The ids of the systems of the site; of all systems for the Admin site (0).
        /// </summary>
        IReadOnlyList<int> GetSiteSystemIds(int siteId);

        /// <summary>
        /// The number of the systems' records of alarms raised before the time.
        /// </summary>
        int CountRecordsOlderThan(IEnumerable<int> systemIds, DateTime time);

        /// <summary>
        /// Deletes the systems' records of alarms raised before the time.
        /// </summary>
        void DeleteRecordsOlderThan(IEnumerable<int> systemIds, DateTime time);

        void SetCleanupTaskStatus(string taskId, CleanupStatus status);

        /// <summary>
        /// The status of the cleanup task; <see cref="CleanupStatus.Unknown"/> for no such task.
        /// </summary>
        CleanupStatus GetCleanupTaskStatus(string taskId);
    }
}
