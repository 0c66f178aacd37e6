namespace Torrinor.BusinessDomains.AlarmHistory.Cleanup.Manual
{
    /// <summary>
    /// Runs manual cleanups of the alarm history.
    /// </summary>
    public interface IAlarmHistoryManualCleanupExecuter
    {
    }
}
