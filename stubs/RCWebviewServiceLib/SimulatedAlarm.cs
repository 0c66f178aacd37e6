// Part of the stand-in for the device service (see SimulatedSystems.cs): one alarm active on a
// simulated system.

using System;

namespace RCWebviewServiceLib
{
    /// <summary>
    /// An active alarm, raised by an object of a device.
    /// </summary>
    public class SimulatedAlarm
    {
        /// <summary>
        /// Gets or sets the alarm's number on its system.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the instance number of the device that raised it.
        /// </summary>
        public uint Device { get; set; }

        /// <summary>
        /// Gets or sets the mnemonic of the object that raised it.
        /// </summary>
        public string Source { get; set; }

        /// <summary>
        /// Gets or sets the name of the object that raised it.
        /// </summary>
        public string SourceName { get; set; }

        /// <summary>
        /// Gets or sets the alarm's priority number.
        /// </summary>
        public int Priority { get; set; }

        /// <summary>
        /// Gets or sets the alarm's type number.
        /// </summary>
        public int Type { get; set; }

        /// <summary>
        /// Gets or sets the alarm's state ("Alarm", "Fault", "Normal").
        /// </summary>
        public string State { get; set; }

        /// <summary>
        /// Gets or sets the alarm's message text.
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Gets or sets the action the alarm asks for.
        /// </summary>
        public string Action { get; set; }

        /// <summary>
        /// Gets or sets when it was raised.
        /// </summary>
        public DateTime TimeCreated { get; set; }

        /// <summary>
        /// Gets or sets who acknowledged it, or null.
        /// </summary>
        public string AckedUser { get; set; }

        /// <summary>
        /// Gets or sets when it was acknowledged, or null.
        /// </summary>
        public DateTime? TimeAcknowledged { get; set; }

        /// <summary>
        /// Gets or sets when it returned to normal, or null.
        /// </summary>
        public DateTime? TimeReset { get; set; }
    }
}
