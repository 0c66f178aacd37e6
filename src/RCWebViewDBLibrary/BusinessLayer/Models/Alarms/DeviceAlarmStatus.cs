namespace RCWebViewDBLibrary.BusinessLayer.Models.Alarms
{
    /// <summary>
    /// An alarm active on a system, as the device service reports it, with the descriptions of
    /// its system, priority and type.
    /// </summary>
    public class DeviceAlarmStatus : IDeviceAlarmStatus
    {
        public string AckedUser { get; set; }

        public string Action { get; set; }

        public string CommunicationProtocol { get; set; }

        public string MessageText { get; set; }

        public string Priority { get; set; }

        public int? PriorityNumber { get; set; }

        public string SourceDeviceIdentifier { get; set; }

        public string SourceDeviceName { get; set; }

        public string State { get; set; }

        public string System { get; set; }

        public int SystemId { get; set; }

        public string TimeAcknowledged { get; set; }

        public string TimeCreated { get; set; }

        public string TimeReset { get; set; }

        public string Type { get; set; }

        public int? TypeNumber { get; set; }
    }
}
