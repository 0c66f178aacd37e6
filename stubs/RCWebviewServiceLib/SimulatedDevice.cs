// Part of the stand-in for the device service (see SimulatedSystems.cs): one simulated device.

using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace RCWebviewServiceLib
{
    /// <summary>
    /// A device (panel) of a system and its objects.
    /// </summary>
    public class SimulatedDevice
    {
        /// <summary>
        /// Gets or sets the device's instance number.
        /// </summary>
        public uint Instance { get; set; }

        /// <summary>
        /// Gets or sets the device's name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the device's model number.
        /// </summary>
        public int DeviceType { get; set; }

        /// <summary>
        /// Gets the device's other data, by name.
        /// </summary>
        public Dictionary<string, JToken> Properties { get; } = new Dictionary<string, JToken>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Gets the device's objects.
        /// </summary>
        public List<SimulatedObject> Objects { get; } = new List<SimulatedObject>();
    }
}
