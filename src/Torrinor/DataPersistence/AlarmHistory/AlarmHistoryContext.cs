namespace Torrinor.DataPersistence.AlarmHistory
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using RCWebViewDBLibrary.Database_Accessors;
    using RCWebViewDBLibrary.Models;
    using Torrinor.BusinessDomains.AlarmHistory.Cleanup;

    /// <summary>
    /// Reads and deletes the alarm history rows of the main database, the configurations of their
    /// automatic cleanup, and the status of the manual cleanup tasks (AsyncStatus rows whose
    /// process id is the task id).
    /// </summary>
    public class AlarmHistoryContext
    {
        /// <summary>
        /// The bytes of a row's columns other than its texts.
        /// </summary>
        private const int FixedRowBytes = 56;

        private readonly IDatabaseAccessor databaseAccessor;

        /// <summary>
        /// Initializes a new instance of the <see cref="AlarmHistoryContext"/> class.
        /// </summary>
        /// <param name="databaseAccessor">
        /// The accessor of the main database; the caller owns it.
        /// </param>
        public AlarmHistoryContext(IDatabaseAccessor databaseAccessor)
        {
            this.databaseAccessor = databaseAccessor;
        }

        /// <summary>
        /// The number of rows and the bytes of their data: their texts at two bytes a character
        /// and the fixed bytes of the other columns.
        /// </summary>
        public (int RecordCount, long DataBytes) GetHistorySize()
        {
            var history = this.databaseAccessor.GetTable<AlarmHistory>();
            int count = history.Count();
            long textLength = history.Sum(ah => (long?)((ah.SystemName ?? string.Empty).Length + (ah.MessageText ?? string.Empty).Length
                + (ah.Source ?? string.Empty).Length + (ah.SourceName ?? string.Empty).Length + (ah.AcknowledgingUser ?? string.Empty).Length)) ?? 0;
            return (count, (textLength * 2) + ((long)count * AlarmHistoryContext.FixedRowBytes));
        }

        public AlarmHistoryCleanupConfiguration GetCleanupConfiguration(int siteId)
        {
            return this.databaseAccessor.GetTable<AlarmHistoryCleanupConfiguration>().FirstOrDefault(configuration => configuration.SiteId == siteId);
        }

        /// <summary>
        /// Adds or updates the site's configuration.
        /// </summary>
        public void SaveCleanupConfiguration(IAutomaticCleanupConfiguration configuration)
        {
            AlarmHistoryCleanupConfiguration row = this.GetCleanupConfiguration(configuration.SiteId);
            if (row == null)
            {
                row = new AlarmHistoryCleanupConfiguration { SiteId = configuration.SiteId };
                this.databaseAccessor.GetTable<AlarmHistoryCleanupConfiguration>().InsertOnSubmit(row);
            }

            row.Enabled = configuration.Enabled;
            row.PurgeAgeMonths = configuration.PurgeAgeMonths;
            row.PurgeTime24h = configuration.PurgeTime24h;
            this.databaseAccessor.SubmitChanges();
        }

        /// <summary>
        /// The ids of the systems of the site; of all systems for the Admin site (0).
        /// </summary>
        public IReadOnlyList<int> GetSiteSystemIds(int siteId)
        {
            return this.databaseAccessor.GetTable<Systems>().Where(system => siteId == 0 || system.SiteId == siteId).Select(system => system.Id).ToList();
        }

        public int CountRecordsOlderThan(IEnumerable<int> systemIds, DateTime time)
        {
            List<int> systems = systemIds.ToList();
            return this.databaseAccessor.GetTable<AlarmHistory>().Count(ah => systems.Contains(ah.SystemId) && ah.AlarmTime < time);
        }

        /// <summary>
        /// Deletes the rows with one statement, its values as parameters.
        /// </summary>
        public void DeleteRecordsOlderThan(IEnumerable<int> systemIds, DateTime time)
        {
            List<object> values = new List<object> { time };
            values.AddRange(systemIds.Distinct().Cast<object>());
            if (values.Count == 1)
            {
                return;
            }

            string systems = string.Join(", ", Enumerable.Range(1, values.Count - 1).Select(i => "{" + i + "}"));
            this.databaseAccessor.Database.ExecuteCommand("DELETE FROM AlarmHistory WHERE AlarmTime < {0} AND SystemId IN (" + systems + ")", values.ToArray());
        }

        /// <summary>
        /// Sets the status of the task, adding its row at the first status.
        /// </summary>
        public void SetTaskStatus(string taskId, CleanupStatus status)
        {
            AsyncStatus row = this.databaseAccessor.GetTable<AsyncStatus>().FirstOrDefault(task => task.ProcessId == taskId);
            if (row == null)
            {
                row = new AsyncStatus { ProcessId = taskId };
                this.databaseAccessor.GetTable<AsyncStatus>().InsertOnSubmit(row);
            }

            row.Result = status == CleanupStatus.InProgress ? null : status.ToString();
            row.Aborted = status == CleanupStatus.Failed;
            this.databaseAccessor.SubmitChanges();
        }

        public CleanupStatus GetTaskStatus(string taskId)
        {
            AsyncStatus row = this.databaseAccessor.GetTable<AsyncStatus>().FirstOrDefault(task => task.ProcessId == taskId);
            if (row == null)
            {
                return CleanupStatus.Unknown;
            }

            return row.Result == null ? CleanupStatus.InProgress : (CleanupStatus)Enum.Parse(typeof(CleanupStatus), row.Result);
        }
    }
}
