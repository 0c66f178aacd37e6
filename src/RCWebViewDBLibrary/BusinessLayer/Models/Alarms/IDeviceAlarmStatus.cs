namespace RCWebViewDBLibrary.BusinessLayer.Models.Alarms
{
    /// <summary>
    /// An alarm active on a system, as the device service reports it, with the descriptions of
    /// its system, priority and type. Times are text as the device service gives them.
    /// </summary>
    public interface IDeviceAlarmStatus
    {
        string AckedUser { get; }

        string Action { get; }

        string CommunicationProtocol { get; }

        string MessageText { get; }

        /// <summary>
        /// Gets the name of the priority.
        /// </summary>
        string Priority { get; }

        int? PriorityNumber { get; }

        /// <summary>
        /// Gets the instance number of the device that raised the alarm.
        /// </summary>
        string SourceDeviceIdentifier { get; }

        string SourceDeviceName { get; }

        string State { get; }

        /// <summary>
        /// Gets the name of the system.
        /// </summary>
        string System { get; }

        int SystemId { get; }

        string TimeAcknowledged { get; }

        string TimeCreated { get; }

        string TimeReset { get; }

        /// <summary>
        /// Gets the name of the type.
        /// </summary>
        string Type { get; }

        int? TypeNumber { get; }
    }
}
