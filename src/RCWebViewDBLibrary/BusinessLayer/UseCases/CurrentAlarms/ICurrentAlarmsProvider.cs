namespace RCWebViewDBLibrary.BusinessLayer.UseCases.CurrentAlarms
{
    using System.Collections.Generic;
    using RCWebViewDBLibrary.BusinessLayer.Models.Alarms;

    /// <summary>
    /// Provides the active alarms of systems, filtered by priority and type.
    /// </summary>
    public interface ICurrentAlarmsProvider
    {
        /// <summary>
        /// The alarms active on the systems whose priority and type numbers are among those given;
        /// an empty list of priorities or types keeps all.
        /// </summary>
        IReadOnlyList<DeviceAlarmStatus> GetCurrentAlarms(List<int> systemIds, List<int> alarmPriorities, List<int> alarmTypes);
    }
}
