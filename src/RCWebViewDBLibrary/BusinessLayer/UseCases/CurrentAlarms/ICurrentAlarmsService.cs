namespace RCWebViewDBLibrary.BusinessLayer.UseCases.CurrentAlarms
{
    using System.Collections.Generic;
    using RCWebViewDBLibrary.BusinessLayer.Models.Alarms;

    /// <summary>
    /// Reads the alarms that are active on the systems.
    /// </summary>
    public interface ICurrentAlarmsService
    {
        IReadOnlyList<DeviceAlarmStatus> GetCurrentAlarms(IEnumerable<int> systemIds);
    }
}
