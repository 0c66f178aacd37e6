// Part of the stand-in for the device service (see SimulatedSystems.cs): one simulated system.

using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace RCWebviewServiceLib
{
    /// <summary>
    /// A system: its devices (panels) and the alarms active on them.
    /// </summary>
    public class SimulatedSystem
    {
        /// <summary>
        /// Gets or sets the id the system has in the main database.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the service reaches the system.
        /// </summary>
        public bool Available { get; set; } = true;

        /// <summary>
        /// Gets the system's other data, by name.
        /// </summary>
        public Dictionary<string, JToken> Properties { get; } = new Dictionary<string, JToken>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Gets the system's devices.
        /// </summary>
        public List<SimulatedDevice> Devices { get; } = new List<SimulatedDevice>();

        /// <summary>
        /// Gets the alarms active on the system, oldest first.
        /// </summary>
        public List<SimulatedAlarm> Alarms { get; } = new List<SimulatedAlarm>();

        /// <summary>
        /// The device with the instance number, or null.
        /// </summary>
        public SimulatedDevice FindDevice(uint instance)
        {
            return this.Devices.FirstOrDefault(device => device.Instance == instance);
        }

        /// <summary>
        /// The object with the mnemonic on any of the devices (case ignored), or null.
        /// </summary>
        public SimulatedObject FindObject(string mnemonic)
        {
            return this.Devices.SelectMany(device => device.Objects).FirstOrDefault(item => string.Equals(item.Mnemonic, mnemonic, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The device that holds the object with the mnemonic, or null.
        /// </summary>
        public SimulatedDevice FindDeviceOf(string mnemonic)
        {
            return this.Devices.FirstOrDefault(device => device.Objects.Any(item => string.Equals(item.Mnemonic, mnemonic, StringComparison.OrdinalIgnoreCase)));
        }
    }
}
