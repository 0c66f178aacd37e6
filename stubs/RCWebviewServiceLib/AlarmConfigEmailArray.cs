// Part of the stand-in for the device service (see Webview.cs): the COM class
// AlarmConfigEmailArray (CLSID A61FD38E-7241-4048-9ACD-93836D1C1ACC).

namespace RCWebviewServiceLib
{
    /// <summary>
    /// E-mail recipients of alarms, from 1.
    /// </summary>
    public class AlarmConfigEmailArray : OneBasedCollection<AlarmConfigEmail>
    {
    }
}
