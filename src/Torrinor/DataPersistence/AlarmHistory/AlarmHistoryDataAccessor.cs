/*
 * Adapts the alarm history context to the accessor interface of the cleanup domain. Each method
 * passes its arguments straight to one context call and returns that call's result, except
 * GetHistorySize, which turns the byte count into whole kilobytes. The accessor keeps no state
 * beyond the context given at construction, so its calls need no fixed order. Cleanup tasks are
 * followed only through the status the context stores under each task id.
 */
namespace Torrinor.DataPersistence.AlarmHistory
{
    using System;
    using System.Collections.Generic;
    using Torrinor.BusinessDomains.AlarmHistory;
    using Torrinor.BusinessDomains.AlarmHistory.Cleanup;

    /// <summary>
    /// Reads and cleans up the alarm history through the alarm history context.
    /// </summary>
    public class AlarmHistoryDataAccessor : IAlarmHistoryDataAccessor
    {
        private readonly AlarmHistoryContext alarmHistoryContext;

        /// <summary>
        /// Initializes a new instance of the <see cref="AlarmHistoryDataAccessor"/> class.
        /// </summary>
        /// <param name="alarmHistoryContext">
        /// Reads and deletes the alarm history rows.
        /// </param>
        public AlarmHistoryDataAccessor(AlarmHistoryContext alarmHistoryContext)
        {
            this.alarmHistoryContext = alarmHistoryContext;
        }

        public IHistorySize GetHistorySize()
        {
            (int recordCount, long dataBytes) = this.alarmHistoryContext.GetHistorySize();
            // Rounds up to whole kilobytes before the cast to int: 0 bytes gives 0 KB, 1 byte
            // gives (1 + 1023) / 1024 = 1 KB, 1024 bytes gives 1 KB, and 1025 bytes gives 2 KB.
            return new AlarmHistorySize { RecordCount = recordCount, DataSizeKB = (int)((dataBytes + 1023) / 1024) };
        }

        public IAutomaticCleanupConfiguration GetAutomaticCleanupConfiguration(int siteId)
        {
            return this.alarmHistoryContext.GetCleanupConfiguration(siteId);
        }

        public void SaveAutomaticCleanupConfiguration(IAutomaticCleanupConfiguration configuration)
        {
            this.alarmHistoryContext.SaveCleanupConfiguration(configuration);
        }

        public IReadOnlyList<int> GetSiteSystemIds(int siteId)
        {
            return this.alarmHistoryContext.GetSiteSystemIds(siteId);
        }

        public int CountRecordsOlderThan(IEnumerable<int> systemIds, DateTime time)
        {
            return this.alarmHistoryContext.CountRecordsOlderThan(systemIds, time);
        }

        public void DeleteRecordsOlderThan(IEnumerable<int> systemIds, DateTime time)
        {
            this.alarmHistoryContext.DeleteRecordsOlderThan(systemIds, time);
        }

        public void SetCleanupTaskStatus(string taskId, CleanupStatus status)
        {
            this.alarmHistoryContext.SetTaskStatus(taskId, status);
        }

        public CleanupStatus GetCleanupTaskStatus(string taskId)
        {
            return this.alarmHistoryContext.GetTaskStatus(taskId);
        }
    }
}
