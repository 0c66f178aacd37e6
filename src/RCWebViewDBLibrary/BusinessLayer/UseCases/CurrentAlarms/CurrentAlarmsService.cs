namespace RCWebViewDBLibrary.BusinessLayer.UseCases.CurrentAlarms
{
    using System;
    using System.Collections.Generic;
    using Newtonsoft.Json;
    using RCWebViewDBLibrary.BusinessLayer.Models.Alarms;
    using RCWebViewDBLibrary.Database_Accessors;
    using RCWebviewServiceLib;

    /// <summary>
    /// Reads the alarms that are active on the systems from the device service, which reports
    /// them as JSON. A system the service cannot reach is logged and left out.
    /// </summary>
    public class CurrentAlarmsService : ICurrentAlarmsService
    {
        /// <summary>
        /// Times stay the text the service gives.
        /// </summary>
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings { DateParseHandling = DateParseHandling.None };

        private readonly IWebview webview;

        /// <summary>
        /// Initializes a new instance of the <see cref="CurrentAlarmsService"/> class.
        /// </summary>
        /// <param name="webview">
        /// The device service.
        /// </param>
        public CurrentAlarmsService(IWebview webview)
        {
            this.webview = webview;
        }

        public IReadOnlyList<DeviceAlarmStatus> GetCurrentAlarms(IEnumerable<int> systemIds)
        {
            var alarms = new List<DeviceAlarmStatus>();
            foreach (int systemId in systemIds)
            {
                try
                {
                    List<DeviceAlarmStatus> systemAlarms = JsonConvert.DeserializeObject<List<DeviceAlarmStatus>>(this.webview.GetActiveAlarms(systemId), CurrentAlarmsService.Settings);
                    systemAlarms.ForEach(alarm => alarm.SystemId = systemId);
                    alarms.AddRange(systemAlarms);
                }
                catch (Exception ex)
                {
                    GeneralDBAccessor.InsertException(ex);
                }
            }

            return alarms;
        }
    }
}
