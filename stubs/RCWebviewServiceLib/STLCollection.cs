// Part of the stand-in for the device service (see Webview.cs): the COM class STLCollection, the
// single-point trendlogs of a device, counted from 1.

namespace RCWebviewServiceLib
{
    /// <summary>
    /// Single-point trendlogs, counted from 1.
    /// </summary>
    public class STLCollection : OneBasedCollection<BACnetSTL>
    {
    }
}
