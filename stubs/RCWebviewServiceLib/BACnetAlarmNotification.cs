// Part of the stand-in for the device service (see Webview.cs): a notification class of a device
// (an object "{device}NOT-CLS{instance}"), read from the simulated object's properties
// ("alarmType", "alarmPriority", "faultPriority", "normalPriority", "ackBits", "destinations",
// "emails") and written back to them (see WebviewNotificationClasses.cs).

using Newtonsoft.Json.Linq;

namespace RCWebviewServiceLib
{
    /// <summary>
    /// A notification class: where and how the alarms of its objects are sent.
    /// </summary>
    public class BACnetAlarmNotification
    {
        /// <summary>
        /// What it was read as, to tell whether it changed.
        /// </summary>
        internal string Loaded { get; set; }

        public bool IsGood { get; set; }

        public string Mne { get; set; }

        public string Name { get; set; }

        public int AlarmType { get; set; }

        public int AlarmPriority { get; set; }

        public int FaultPriority { get; set; }

        public int NormalPriority { get; set; }

        public byte AckBits { get; set; }

        public string Description { get; set; }

        public AlarmConfigDestinationArray Destinations { get; set; } = new AlarmConfigDestinationArray();

        public AlarmConfigEmailArray Emails { get; set; } = new AlarmConfigEmailArray();

        public bool EmailSupported { get; set; }

        public bool UseLegacyEncoding { get; set; }

        /// <summary>
        /// Gets a value indicating whether it differs from what it was read as.
        /// </summary>
        public bool HasChanged => this.ToProperties().ToString() != this.Loaded;

        /// <summary>
        /// Whether the name may be given to it: no other object of the system has the name.
        /// </summary>
        public bool CheckDescriptor(string name, int systemId)
        {
            return Webview.IsNameFree(systemId, name, this.Mne);
        }

        /// <summary>
        /// The properties of its object.
        /// </summary>
        internal JObject ToProperties()
        {
            return new JObject
            {
                ["name"] = this.Name,
                ["description"] = this.Description,
                ["alarmType"] = this.AlarmType,
                ["alarmPriority"] = this.AlarmPriority,
                ["faultPriority"] = this.FaultPriority,
                ["normalPriority"] = this.NormalPriority,
                ["ackBits"] = this.AckBits,
                ["destinations"] = JArray.FromObject(this.Destinations.Items),
                ["emails"] = JArray.FromObject(this.Emails.Items)
            };
        }
    }
}
