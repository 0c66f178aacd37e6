// Part of the stand-in for the device service (see Webview.cs): the COM class
// AlarmConfigDestinationArray (CLSID E85B5D87-16EE-469C-A771-4FCC945ABC51).

namespace RCWebviewServiceLib
{
    /// <summary>
    /// Recipients of alarms, from 1.
    /// </summary>
    public class AlarmConfigDestinationArray : OneBasedCollection<AlarmConfigDestination>
    {
    }
}
