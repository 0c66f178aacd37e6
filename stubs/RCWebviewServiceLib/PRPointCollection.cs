// Part of the stand-in for the device service (see Webview.cs): the COM class PRPointCollection,
// the points of a points report, counted from 1.

namespace RCWebviewServiceLib
{
    /// <summary>
    /// The points of a points report, counted from 1.
    /// </summary>
    public class PRPointCollection : OneBasedCollection<PRPoint>
    {
    }
}
