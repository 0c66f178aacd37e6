/*
 * JSON response that carries every device alarm status under "deviceAlarmsStatus". The list starts
 * empty, so the field serializes as [] rather than null.
 */
namespace ActiveDirectoryLogin.ViewModels.Alarms
{
    using System.Collections.Generic;
    using Newtonsoft.Json;
    using Torrinor.WebView.WebApp.Response;

    public class CurrentAlarms : HttpResponse
    {
        [JsonProperty(PropertyName = "deviceAlarmsStatus")]
        public List<DeviceAlarmStatus> DeviceAlarmStatuses { get; set; } = new List<DeviceAlarmStatus>();
    }
}
