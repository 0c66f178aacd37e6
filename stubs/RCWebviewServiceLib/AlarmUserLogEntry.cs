// Part of the stand-in for the device service (see Webview.cs): one alarm event of a user's
// session that Webview.LogAlarmsForUser records.

using System;

namespace RCWebviewServiceLib
{
    /// <summary>
    /// An alarm event of a user's session on a system: an alarm check or the logout.
    /// </summary>
    public class AlarmUserLogEntry
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AlarmUserLogEntry"/> class.
        /// </summary>
        public AlarmUserLogEntry(DateTime time, string userName, int systemId, string sessionId, int alarmCheck)
        {
            this.Time = time;
            this.UserName = userName;
            this.SystemId = systemId;
            this.SessionId = sessionId;
            this.AlarmCheck = alarmCheck;
        }

        /// <summary>
        /// Gets the time of the event (UTC).
        /// </summary>
        public DateTime Time { get; }

        /// <summary>
        /// Gets the user's login name.
        /// </summary>
        public string UserName { get; }

        /// <summary>
        /// Gets the id of the system.
        /// </summary>
        public int SystemId { get; }

        /// <summary>
        /// Gets the id of the user's session.
        /// </summary>
        public string SessionId { get; }

        /// <summary>
        /// Gets 1 for an alarm check, 0 for the logout.
        /// </summary>
        public int AlarmCheck { get; }
    }
}
