namespace Torrinor.BusinessDomains.AlarmHistory
{
    /// <summary>
    /// Logs the exceptions of the alarm history services.
    /// </summary>
    public interface IExceptionLogger
    {
    }
}
