// Part of the stand-in for the device service (see Webview.cs): the COM class PRPointValues,
// the state texts of a binary or multi-state point, counted from 1.

namespace RCWebviewServiceLib
{
    /// <summary>
    /// The state texts of a binary or multi-state point, counted from 1.
    /// </summary>
    public class PRPointValues : OneBasedCollection<PRPointValue>
    {
    }
}
