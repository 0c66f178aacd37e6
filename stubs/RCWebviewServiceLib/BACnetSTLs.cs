// Part of the stand-in for the device service (see Webview.cs): the COM class BACnetSTLs, the
// single-point trendlog worksheet of a device (see BACnetTrendlogs.cs).

namespace RCWebviewServiceLib
{
    /// <summary>
    /// The single-point trendlogs of a device.
    /// </summary>
    public class BACnetSTLs : BACnetTrendlogs<STLCollection, BACnetSTL>
    {
    }
}
