namespace RCWebViewDBLibrary.BusinessLayer.UseCases.CurrentAlarms
{
    /// <summary>
    /// Provides the active alarms of systems, filtered by priority and type.
    /// </summary>
    public interface ICurrentAlarmsProvider
    {
    }
}
