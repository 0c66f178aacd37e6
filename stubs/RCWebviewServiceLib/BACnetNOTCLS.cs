// Part of the stand-in for the device service (see Webview.cs): the worksheet of a device's
// notification classes, with the device's limits and memory (its properties
// "maxNotificationClasses", "emailSupported", "dbMemTotal", "dbMemUsed", "nvMemTotal",
// "nvMemUsed").

namespace RCWebviewServiceLib
{
    /// <summary>
    /// The notification classes of a device, as a worksheet that is loaded and saved.
    /// </summary>
    public class BACnetNOTCLS
    {
        public bool IsGood { get; set; }

        public int DeviceType { get; set; }

        public int MaxObjects { get; set; }

        public bool EmailSupported { get; set; }

        public BACnetAlarmNotificationArray NotificationClasses { get; set; } = new BACnetAlarmNotificationArray();

        public uint DBMemTotal { get; set; }

        public uint DBMemUsed { get; set; }

        public uint NVMemTotal { get; set; }

        public uint NVMemUsed { get; set; }

        public bool FirstLoad { get; set; }

        public PointWSState State { get; set; }

        /// <summary>
        /// Gets or sets the BACnet error, as JSON {type, reason}, when it is not good.
        /// </summary>
        public string ErrorCodes { get; set; }

        /// <summary>
        /// Gets or sets the id of the save the worksheet is part of.
        /// </summary>
        public string Guid { get; set; }
    }
}
