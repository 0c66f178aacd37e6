namespace RCWebViewDBLibrary.BusinessLayer.UseCases.CurrentAlarms
{
    using System.Collections.Generic;
    using System.Linq;
    using RCWebViewDBLibrary.BusinessLayer.Models.Alarms;

    /// <summary>
    /// Provides the active alarms of systems: reads them through the alarms service and completes
    /// their descriptions.
    /// </summary>
    public class CurrentAlarmsProvider : ICurrentAlarmsProvider
    {
        private readonly ICurrentAlarmsService currentAlarmsService;

        private readonly IAlarmDescriptionExtender alarmDescriptionExtender;

        /// <summary>
        /// Initializes a new instance of the <see cref="CurrentAlarmsProvider"/> class.
        /// </summary>
        /// <param name="currentAlarmsService">
        /// Reads the active alarms.
        /// </param>
        /// <param name="alarmDescriptionExtender">
        /// Completes the descriptions of the alarms.
        /// </param>
        public CurrentAlarmsProvider(ICurrentAlarmsService currentAlarmsService, IAlarmDescriptionExtender alarmDescriptionExtender)
        {
            this.currentAlarmsService = currentAlarmsService;
            this.alarmDescriptionExtender = alarmDescriptionExtender;
        }

        public IReadOnlyList<DeviceAlarmStatus> GetCurrentAlarms(List<int> systemIds, List<int> alarmPriorities, List<int> alarmTypes)
        {
            List<DeviceAlarmStatus> alarms = this.currentAlarmsService.GetCurrentAlarms(systemIds)
                .Where(alarm => alarmPriorities.Count == 0 || (alarm.PriorityNumber.HasValue && alarmPriorities.Contains(alarm.PriorityNumber.Value)))
                .Where(alarm => alarmTypes.Count == 0 || (alarm.TypeNumber.HasValue && alarmTypes.Contains(alarm.TypeNumber.Value)))
                .ToList();
            this.alarmDescriptionExtender.ExtendDescriptions(alarms);
            return alarms;
        }
    }
}
