// Part of the stand-in for the device service (see SimulatedSystems.cs): the whole state of the
// data file. Its shape, in JSON (names in camel case; all lists may be left out):
// { "specialBuild": "...", "systems": [ { "id": 1, "available": true, "properties": { ... },
//     "devices": [ { "instance": 1001, "name": "Panel 1", "deviceType": 0, "properties": { ... },
//       "objects": [ { "mnemonic": "1001AV1", "name": "Zone temp", "description": "...",
//                      "properties": { "value": "21.5", "units": "degC", ... } } ] } ],
//     "alarms": [ { "id": 1, "device": 1001, "source": "1001AV1", "sourceName": "Zone temp",
//                   "priority": 1, "type": 0, "state": "Alarm", "message": "High",
//                   "timeCreated": "2026-12-01T08:00:00", "ackedUser": null,
//                   "timeAcknowledged": null, "timeReset": null, "action": "" } ] } ] }

using System.Collections.Generic;
using System.Linq;

namespace RCWebviewServiceLib
{
    /// <summary>
    /// The simulated systems.
    /// </summary>
    public class SimulatedState
    {
        /// <summary>
        /// Gets or sets the build of the service.
        /// </summary>
        public string SpecialBuild { get; set; }

        /// <summary>
        /// Gets the systems, by the id they have in the main database.
        /// </summary>
        public List<SimulatedSystem> Systems { get; } = new List<SimulatedSystem>();

        /// <summary>
        /// The system with the id, or null.
        /// </summary>
        public SimulatedSystem FindSystem(int systemId)
        {
            return this.Systems.FirstOrDefault(system => system.Id == systemId);
        }
    }
}
