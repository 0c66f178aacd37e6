// Part of the stand-in for the device service (see Webview.cs): the points of a points report.

namespace RCWebviewServiceLib
{
    /// <summary>
    /// Points of a points report, from 1.
    /// </summary>
    public class PRPointCollection : OneBasedCollection<PRPoint>
    {
    }
}
