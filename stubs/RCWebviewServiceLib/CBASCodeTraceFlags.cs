// Part of the stand-in for the device service (see Webview.cs): the COM class CBASCodeTraceFlags,
// the trace flags of a program's lines (a line traced while running), counted from 1.

namespace RCWebviewServiceLib
{
    /// <summary>
    /// The trace flags of a program's lines (a line traced while running), counted from 1.
    /// </summary>
    public class CBASCodeTraceFlags : OneBasedCollection<bool>
    {
    }
}
