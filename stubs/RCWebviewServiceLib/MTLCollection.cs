// Part of the stand-in for the device service (see Webview.cs): the COM class MTLCollection, the
// multi-point trendlogs of a device, counted from 1.

namespace RCWebviewServiceLib
{
    /// <summary>
    /// Multi-point trendlogs, counted from 1.
    /// </summary>
    public class MTLCollection : OneBasedCollection<BACnetMTL>
    {
    }
}
