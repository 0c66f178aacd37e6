namespace Torrinor.BusinessDomains.AlarmHistory.Cleanup.Manual
{
    /// <summary>
    /// Reports the progress of the cleanups of the alarm history and the size the history has.
    /// </summary>
    public class CleanupStatusChecker : IAlarmHistoryCleanupStatusChecker
    {
        private readonly IAlarmHistoryDataAccessor historyDataAccessor;

        /// <summary>
        /// Initializes a new instance of the <see cref="CleanupStatusChecker"/> class.
        /// </summary>
        /// <param name="historyDataAccessor">
        /// Reads the alarm history.
        /// </param>
        public CleanupStatusChecker(IAlarmHistoryDataAccessor historyDataAccessor)
        {
            this.historyDataAccessor = historyDataAccessor;
        }

        public CleanupStatus CheckCleanupStatus(string taskId)
        {
            return this.historyDataAccessor.GetCleanupTaskStatus(taskId);
        }

        public IHistorySize GetTableSize()
        {
            return this.historyDataAccessor.GetHistorySize();
        }
    }
}
