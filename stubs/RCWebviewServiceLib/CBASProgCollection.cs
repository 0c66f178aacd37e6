// Part of the stand-in for the device service (see Webview.cs): the COM class CBASProgCollection,
// the programs of a device, counted from 1.

namespace RCWebviewServiceLib
{
    /// <summary>
    /// The programs of a device, counted from 1.
    /// </summary>
    public class CBASProgCollection : OneBasedCollection<CBASProg>
    {
    }
}
