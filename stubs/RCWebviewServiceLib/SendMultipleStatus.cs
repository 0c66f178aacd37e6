// Part of the stand-in for the device service (see Webview.cs): the COM class SendMultipleStatus,
// the state of a program code sent to one program of one device.

namespace RCWebviewServiceLib
{
    /// <summary>
    /// The state of a code sent to one program.
    /// </summary>
    public class SendMultipleStatus
    {
        public string Mne { get; set; }

        public string processId { get; set; }

        public int device { get; internal set; }

        public PointWSState State { get; internal set; }

        public string Error { get; internal set; } = string.Empty;

        public string ErrorCodes { get; internal set; } = string.Empty;
    }
}
