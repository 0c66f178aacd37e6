// Part of the stand-in for the device service (see Webview.cs): the notification classes of a
// device.

namespace RCWebviewServiceLib
{
    /// <summary>
    /// Notification classes, from 1.
    /// </summary>
    public class BACnetAlarmNotificationArray : OneBasedCollection<BACnetAlarmNotification>
    {
    }
}
