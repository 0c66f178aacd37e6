namespace Torrinor.BusinessDomains.AlarmHistory.Cleanup.Manual
{
    using System;
    using System.Threading.Tasks;

    /// <summary>
    /// Runs manual cleanups of the alarm history of systems with the services of the container.
    /// </summary>
    public class CleanupExecuter : IAlarmHistoryManualCleanupExecuter
    {
        private readonly IManualCleanupServiceContainer serviceContainer;

        /// <summary>
        /// Initializes a new instance of the <see cref="CleanupExecuter"/> class.
        /// </summary>
        /// <param name="serviceContainer">
        /// The services a manual cleanup uses.
        /// </param>
        public CleanupExecuter(IManualCleanupServiceContainer serviceContainer)
        {
            this.serviceContainer = serviceContainer;
        }

        /// <summary>
        /// Checks the user's access to the systems, audits the cleanup and deletes the records in
        /// the background; the task's status tells when it is done.
        /// </summary>
        /// <exception cref="SystemAccessException">
        /// The user may not access every one of the systems.
        /// </exception>
        public string StartManualCleanupTask(int[] systems, int purgeAge)
        {
            systems = systems ?? new int[0];
            this.serviceContainer.SystemAccessValidator.ValidateSystemsAccess(systems);

            string taskId = Guid.NewGuid().ToString();
            DateTime purgeTime = CleanupExecuter.GetPurgeTime(purgeAge);
            IAlarmHistoryDataAccessor historyDataAccessor = this.serviceContainer.HistoryDataAccessor;
            historyDataAccessor.SetCleanupTaskStatus(taskId, CleanupStatus.InProgress);
            this.serviceContainer.AuditLogger.LogCleanup(systems, purgeAge);

            Task.Run(() =>
            {
                try
                {
                    historyDataAccessor.DeleteRecordsOlderThan(systems, purgeTime);
                    historyDataAccessor.SetCleanupTaskStatus(taskId, CleanupStatus.Completed);
                }
                catch (Exception ex)
                {
                    this.serviceContainer.ExceptionLogger.Log(ex);
                    historyDataAccessor.SetCleanupTaskStatus(taskId, CleanupStatus.Failed);
                }
            });

            return taskId;
        }

        public int GetCleanupCount(int[] systems, int purgeAge)
        {
            return this.serviceContainer.HistoryDataAccessor.CountRecordsOlderThan(systems ?? new int[0], CleanupExecuter.GetPurgeTime(purgeAge));
        }

        /// <summary>
        /// Records of alarms raised before this time are older than the age in months.
        /// </summary>
        private static DateTime GetPurgeTime(int purgeAge)
        {
            return DateTime.Now.AddMonths(-purgeAge);
        }
    }
}
