namespace Torrinor.BusinessDomains.AlarmHistory.Cleanup.Manual
{
    /// <summary>
    /// Reports the progress of the cleanups of the alarm history.
    /// </summary>
    public interface IAlarmHistoryCleanupStatusChecker
    {
        CleanupStatus CheckCleanupStatus(string taskId);

        IHistorySize GetTableSize();
    }
}
