// Part of the stand-in for the device service (see Webview.cs): the COM class AlarmConfigEmail
// (CLSID FAC28DAD-25DA-4515-B5B5-0557806008AF), an e-mail recipient of a notification class's
// alarms.

namespace RCWebviewServiceLib
{
    /// <summary>
    /// An e-mail recipient of alarms.
    /// </summary>
    public class AlarmConfigEmail
    {
        public string EmailAddress { get; set; }

        public byte Days { get; set; }

        public byte Events { get; set; }

        public string FromTime { get; set; }

        public string ToTime { get; set; }
    }
}
