// Part of the stand-in for the device service (see Webview.cs): one state text of a binary or
// multi-state point (PRPoint.Values).

namespace RCWebviewServiceLib
{
    /// <summary>
    /// A state text of a point.
    /// </summary>
    public class PRPointValue
    {
        public string Name { get; set; }
    }
}
