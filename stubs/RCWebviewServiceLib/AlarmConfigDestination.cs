// Part of the stand-in for the device service (see Webview.cs): the COM class
// AlarmConfigDestination (CLSID 44931D58-BFA6-419E-BEA4-214A4D7E440D), a recipient of a
// notification class's alarms.

namespace RCWebviewServiceLib
{
    /// <summary>
    /// A recipient of alarms: a device, a network, every device, or a MAC address of a network.
    /// </summary>
    public class AlarmConfigDestination
    {
        public int DestinationType { get; set; }

        public string DestinationLocation { get; set; }

        public int MACAddressNetwork { get; set; }

        public byte Days { get; set; }

        public byte Events { get; set; }

        public string FromTime { get; set; }

        public string ToTime { get; set; }

        public bool Confirmed { get; set; }

        public int Process { get; set; }
    }
}
