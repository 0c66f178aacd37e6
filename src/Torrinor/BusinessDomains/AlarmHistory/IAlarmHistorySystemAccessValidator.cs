namespace Torrinor.BusinessDomains.AlarmHistory
{
    /// <summary>
    /// Checks that the systems whose alarm history is asked for may be accessed.
    /// </summary>
    public interface IAlarmHistorySystemAccessValidator
    {
    }
}
