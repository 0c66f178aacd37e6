// Part of the stand-in for the device service (see Webview.cs): the COM class BACnetMTLs, the
// multi-point trendlog worksheet of a device (see BACnetTrendlogs.cs).

namespace RCWebviewServiceLib
{
    /// <summary>
    /// The multi-point trendlogs of a device.
    /// </summary>
    public class BACnetMTLs : BACnetTrendlogs<MTLCollection, BACnetMTL>
    {
    }
}
