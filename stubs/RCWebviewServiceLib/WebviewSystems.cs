// Part of the stand-in for the device service (see Webview.cs): the members that report on a
// simulated system as a whole (its service, connected device, custom units and the alarms that
// pop up for a user's session), worked out from the state of SimulatedSystems.

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;

namespace RCWebviewServiceLib
{
    /// <summary>
    /// The device service: its systems.
    /// </summary>
    public partial class Webview
    {
        /// <summary>
        /// The alarms already shown to each session on each system ("system/session" to alarm ids).
        /// </summary>
        private static readonly ConcurrentDictionary<string, HashSet<int>> ShownAlarms = new ConcurrentDictionary<string, HashSet<int>>();

        /// <summary>
        /// The build of the service: the state's "specialBuild"; empty when it has none.
        /// </summary>
        public string GetSpecialBuild()
        {
            return SimulatedSystems.Read(state => state.SpecialBuild) ?? string.Empty;
        }

        /// <summary>
        /// The device the service talks to the system through: the system's property
        /// "connectedDevice", else its first device; 0 when it has none.
        /// </summary>
        public int GetConnectedDevice(int systemId)
        {
            return SimulatedSystems.Read(state =>
            {
                SimulatedSystem system = state.FindSystem(systemId);
                JToken connected = null;
                if (system == null || system.Properties.TryGetValue("connectedDevice", out connected))
                {
                    return connected?.Value<int>() ?? 0;
                }

                return (int)(system.Devices.FirstOrDefault()?.Instance ?? 0);
            });
        }

        /// <summary>
        /// The custom units of the system: its property "customUnits"; empty when it has none.
        /// </summary>
        public string GetCustomUnits(int systemId)
        {
            return SimulatedSystems.Read(state =>
            {
                JToken units = null;
                state.FindSystem(systemId)?.Properties.TryGetValue("customUnits", out units);
                return units == null ? string.Empty : units.Type == JTokenType.String ? (string)units : units.ToString();
            });
        }

        /// <summary>
        /// The alarms active on the system that the session has not been shown yet, oldest first,
        /// as the Base64 form of the UTF-16 text of a JSON array (one object per alarm); empty
        /// when there are none. Each alarm is shown to a session once.
        /// </summary>
        /// <param name="systemId">The id of the system.</param>
        /// <param name="userName">The user's login name.</param>
        /// <param name="sessionId">The id of the user's session.</param>
        /// <param name="multiSystem">Whether the poll covers several systems.</param>
        public string GetPopupAlarms(int systemId, string userName, string sessionId, bool multiSystem)
        {
            HashSet<int> shown = Webview.ShownAlarms.GetOrAdd(systemId + "/" + sessionId, key => new HashSet<int>());
            List<SimulatedAlarm> alarms = SimulatedSystems.Read(state => state.FindSystem(systemId)?.Alarms.Where(alarm => alarm.TimeReset == null).ToList() ?? new List<SimulatedAlarm>());
            var popup = new JArray();
            lock (shown)
            {
                foreach (SimulatedAlarm alarm in alarms.Where(alarm => shown.Add(alarm.Id)))
                {
                    popup.Add(new JObject
                    {
                        ["id"] = alarm.Id,
                        ["device"] = alarm.Device,
                        ["source"] = alarm.Source,
                        ["sourceName"] = alarm.SourceName,
                        ["priority"] = alarm.Priority,
                        ["type"] = alarm.Type,
                        ["state"] = alarm.State,
                        ["message"] = alarm.Message,
                        ["time"] = alarm.TimeCreated
                    });
                }
            }

            return popup.Count == 0 ? string.Empty : Convert.ToBase64String(Encoding.Unicode.GetBytes(popup.ToString(Newtonsoft.Json.Formatting.None)));
        }
    }
}
