// Part of the stand-in for the device service (see Webview.cs): the COM class WVBACnetDevice, what
// the service knows of a device of a system.

namespace RCWebviewServiceLib
{
    /// <summary>
    /// A device of a system.
    /// </summary>
    public class WVBACnetDevice
    {
        /// <summary>
        /// Gets or sets the device's model number (23 an FEC, 34 an LCM).
        /// </summary>
        public int DeviceType { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the device speaks BACnet only (no RCP).
        /// </summary>
        public bool IsBACnetOnly { get; set; }
    }
}
