namespace RCWebViewDBLibrary.BusinessLayer.UseCases.CurrentAlarms
{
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
    }
}
