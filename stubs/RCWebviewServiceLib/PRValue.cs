// Part of the stand-in for the device service (see Webview.cs): one state of a binary or
// multi-state point.

namespace RCWebviewServiceLib
{
    /// <summary>
    /// A state a point can take.
    /// </summary>
    public class PRValue
    {
        /// <summary>
        /// Gets or sets the state's text.
        /// </summary>
        public string Name { get; set; }
    }
}
