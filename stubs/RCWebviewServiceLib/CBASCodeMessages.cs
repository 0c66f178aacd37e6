// Part of the stand-in for the device service (see Webview.cs): the COM class CBASCodeMessages,
// the messages of the compiler, counted from 1.

namespace RCWebviewServiceLib
{
    /// <summary>
    /// The messages of the compiler, counted from 1.
    /// </summary>
    public class CBASCodeMessages : OneBasedCollection<string>
    {
    }
}
