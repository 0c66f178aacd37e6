// Part of the stand-in for the device service (see Webview.cs): the COM class BACnetObject, an
// object named by its mnemonic, such as a point of a trendlog.

namespace RCWebviewServiceLib
{
    /// <summary>
    /// An object of a system, by mnemonic.
    /// </summary>
    public class BACnetObject
    {
        /// <summary>
        /// Gets or sets the object's mnemonic.
        /// </summary>
        public string Mne { get; set; }
    }
}
