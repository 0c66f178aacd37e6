// Part of the stand-in for the device service (see Webview.cs): the states of a point.

namespace RCWebviewServiceLib
{
    /// <summary>
    /// The states of a point, from 1.
    /// </summary>
    public class PRValueCollection : OneBasedCollection<PRValue>
    {
    }
}
