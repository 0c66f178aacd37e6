namespace Torrinor.BusinessDomains.AlarmHistory
{
    /// <summary>
    /// A system whose alarm history may be cleaned up.
    /// </summary>
    public interface IAlarmHistorySystemInfo
    {
        int Id { get; }

        string SystemName { get; }
    }
}
