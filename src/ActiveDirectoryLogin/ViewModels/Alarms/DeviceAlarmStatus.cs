/*
 * The JSON view of a single device alarm, with each property given a camelCase name for the
 * client. Times, priority and type text are plain strings, so the values are sent as they were
 * formatted.
 */
namespace ActiveDirectoryLogin.ViewModels.Alarms
{
    using Newtonsoft.Json;
    using RCWebViewDBLibrary.BusinessLayer.Models.Alarms;
    using Torrinor.WebView.WebApp.Response;

    public class DeviceAlarmStatus : HttpResponse, IDeviceAlarmStatus
    {
        [JsonProperty(PropertyName = "ackedUser")]
        public string AckedUser { get; set; }

        [JsonProperty(PropertyName = "action")]
        public string Action { get; set; }

        [JsonProperty(PropertyName = "communicationProtocol")]
        public string CommunicationProtocol { get; set; }

        [JsonProperty(PropertyName = "messageText")]
        public string MessageText { get; set; }

        [JsonProperty(PropertyName = "priority")]
        public string Priority { get; set; }

        /// <summary>
        /// This is nullable, so an unset priority serializes as null instead of 0.
        /// </summary>
        [JsonProperty(PropertyName = "priorityNumber")]
        public int? PriorityNumber { get; set; }

        [JsonProperty(PropertyName = "sourceDeviceIdentifier")]
        public string SourceDeviceIdentifier { get; set; }

        [JsonProperty(PropertyName = "sourceDeviceName")]
        public string SourceDeviceName { get; set; }

        [JsonProperty(PropertyName = "state")]
        public string State { get; set; }

        /// <summary>
        /// Inside this class the property name System hides the System namespace, so code added
        /// here must write global::System to reach it.
        /// </summary>
        [JsonProperty(PropertyName = "system")]
        public string System { get; set; }

        /// <summary>
        /// This one is not nullable, so an unset system id serializes as 0.
        /// </summary>
        [JsonProperty(PropertyName = "systemId")]
        public int SystemId { get; set; }

        [JsonProperty(PropertyName = "timeAcknowledged")]
        public string TimeAcknowledged { get; set; }

        [JsonProperty(PropertyName = "timeCreated")]
        public string TimeCreated { get; set; }

        [JsonProperty(PropertyName = "timeReset")]
        public string TimeReset { get; set; }

        [JsonProperty(PropertyName = "type")]
        public string Type { get; set; }

        /// <summary>
        /// Like PriorityNumber, this is nullable and serializes as null when unset.
        /// </summary>
        [JsonProperty(PropertyName = "typeNumber")]
        public int? TypeNumber { get; set; }
    }
}
