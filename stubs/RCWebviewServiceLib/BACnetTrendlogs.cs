// Part of the stand-in for the device service (see Webview.cs): what the COM classes BACnetMTLs
// and BACnetSTLs share, the trendlog worksheet of a device: its trendlogs of one kind and what the
// device tells of them, from the device's property bag ("max" and the kind, such as "maxMTL",
// else the number it holds; "unsupportedProperties", a list of property numbers; "dbMemTotal",
// "dbMemUsed", "nvMemTotal", "nvMemUsed").

using System.Linq;

namespace RCWebviewServiceLib
{
    /// <summary>
    /// The trendlogs of one kind of a device.
    /// </summary>
    public abstract class BACnetTrendlogs<TCollection, TTrendlog>
        where TCollection : OneBasedCollection<TTrendlog>, new()
        where TTrendlog : BACnetTrendlog
    {
        private int[] unsupported = new int[0];

        /// <summary>
        /// Gets a value indicating whether the worksheet was read; else <see cref="ErrorCodes"/>
        /// tells why not.
        /// </summary>
        public bool IsGood { get; internal set; }

        public string ErrorCodes { get; internal set; } = string.Empty;

        /// <summary>
        /// Gets a value indicating whether the worksheet has been loaded from the device.
        /// </summary>
        public bool FirstLoad { get; internal set; }

        public PointWSState State { get; internal set; } = PointWSState.PointWSState_Idle;

        public int DeviceType { get; internal set; }

        public int MaxObjects { get; internal set; }

        public uint DBMemTotal { get; internal set; }

        public uint DBMemUsed { get; internal set; }

        public uint NVMemTotal { get; internal set; }

        public uint NVMemUsed { get; internal set; }

        public TCollection Trendlogs { get; } = new TCollection();

        /// <summary>
        /// Whether the device supports the property (an ObjectPropertiesFlags or property enum value).
        /// </summary>
        public bool IsPropSupported(int property)
        {
            return !this.unsupported.Contains(property);
        }

        /// <summary>
        /// Reads what the device tells of its trendlogs.
        /// </summary>
        internal void ReadDevice(SimulatedDevice device, string kind)
        {
            this.IsGood = this.FirstLoad = true;
            this.DeviceType = device.DeviceType;
            this.MaxObjects = Webview.DeviceProperty(device, "max" + kind, this.Trendlogs.Count);
            this.unsupported = Webview.DeviceProperty(device, "unsupportedProperties", new int[0]);
            this.DBMemTotal = Webview.DeviceProperty(device, "dbMemTotal", 0u);
            this.DBMemUsed = Webview.DeviceProperty(device, "dbMemUsed", 0u);
            this.NVMemTotal = Webview.DeviceProperty(device, "nvMemTotal", 0u);
            this.NVMemUsed = Webview.DeviceProperty(device, "nvMemUsed", 0u);
        }
    }
}
