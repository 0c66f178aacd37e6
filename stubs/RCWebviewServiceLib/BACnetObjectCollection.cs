// Part of the stand-in for the device service (see Webview.cs): the COM class
// BACnetObjectCollection, the objects (points) of a trendlog, counted from 1.

namespace RCWebviewServiceLib
{
    /// <summary>
    /// Objects, counted from 1.
    /// </summary>
    public class BACnetObjectCollection : OneBasedCollection<BACnetObject>
    {
    }
}
