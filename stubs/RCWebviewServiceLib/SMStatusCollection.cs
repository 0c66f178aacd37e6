// Part of the stand-in for the device service (see Webview.cs): the COM class SMStatusCollection,
// the programs a code is sent to, each with its state, counted from 1.

namespace RCWebviewServiceLib
{
    /// <summary>
    /// The programs a code is sent to, each with its state, counted from 1.
    /// </summary>
    public class SMStatusCollection : OneBasedCollection<SendMultipleStatus>
    {
    }
}
