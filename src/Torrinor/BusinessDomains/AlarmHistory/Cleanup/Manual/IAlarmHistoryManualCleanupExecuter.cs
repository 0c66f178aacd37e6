namespace Torrinor.BusinessDomains.AlarmHistory.Cleanup.Manual
{
    /// <summary>
    /// Runs manual cleanups of the alarm history.
    /// </summary>
    public interface IAlarmHistoryManualCleanupExecuter
    {
        /// <summary>
        /// Starts deleting the systems' records older than the age in months, in the background.
        /// </summary>
        /// <returns>
        /// The id of the cleanup task.
        /// </returns>
        string StartManualCleanupTask(int[] systems, int purgeAge);

        /// <summary>
        /// The number of the systems' records older than the age in months.
        /// </summary>
        int GetCleanupCount(int[] systems, int purgeAge);
    }
}
