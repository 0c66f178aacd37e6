namespace RCWebViewDBLibrary.BusinessLayer.Models.Alarms
{
    /// <summary>
    /// An alarm active on a system, as the device service reports it, with the descriptions of
    /// its system, priority and type. Times are text as the device service gives them.
    /// </summary>
    public interface IDeviceAlarmStatus
    {
    }
}
