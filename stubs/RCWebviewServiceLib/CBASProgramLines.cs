// Part of the stand-in for the device service (see Webview.cs): the COM class CBASProgramLines,
// the lines of a program's code, counted from 1.

namespace RCWebviewServiceLib
{
    /// <summary>
    /// The lines of a program's code, counted from 1.
    /// </summary>
    public class CBASProgramLines : OneBasedCollection<string>
    {
    }
}
