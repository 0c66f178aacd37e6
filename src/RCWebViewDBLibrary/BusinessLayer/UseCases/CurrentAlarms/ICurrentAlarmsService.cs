namespace RCWebViewDBLibrary.BusinessLayer.UseCases.CurrentAlarms
{
    /// <summary>
    /// Reads the alarms that are active on the systems.
    /// </summary>
    public interface ICurrentAlarmsService
    {
    }
}
