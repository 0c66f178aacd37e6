namespace Torrinor.BusinessDomains.AlarmHistory
{
    /// <summary>
    /// Reads and cleans up the alarm history of the systems and the configuration of its automatic
    /// cleanup.
    /// </summary>
    public interface IAlarmHistoryDataAccessor
    {
    }
}
