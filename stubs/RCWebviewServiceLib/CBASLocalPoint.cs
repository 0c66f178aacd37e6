// Part of the stand-in for the device service (see Webview.cs): one named value of a program, a
// local variable or a point its code names (CBASLocalPointList).

namespace RCWebviewServiceLib
{
    /// <summary>
    /// A named value of a program.
    /// </summary>
    public class CBASLocalPoint
    {
        public string Name { get; set; }

        public string Value { get; set; }
    }
}
