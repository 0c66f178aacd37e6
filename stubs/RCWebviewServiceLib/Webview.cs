// Stand-in for the device service, the COM class Webview of RCWebviewServiceLib (CLSID
// D8A5AED4-9D62-4640-AD93-AD3804B219D8), which holds the licence of the installation and reaches
// the BACnet panels of the systems. Mono has no COM, so this plain class takes its place; the code
// creates it with `new Webview()`. Its members are those that the files in the build call; the
// panel members join as their callers enter the build and work on the simulated systems of
// SimulatedSystems (a data file that Web.config names), shared by all instances. It reports that there is no licence (DESIGN.md, Licence): no
// key, setting or date changes that.

using System;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json.Linq;

namespace RCWebviewServiceLib
{
    /// <summary>
    /// The device service.
    /// </summary>
    public partial class Webview : IWebview
    {
        /// <summary>
        /// There is no licence: no customer, no licensed systems, and an expiry day that has long
        /// passed (<see cref="DateTime.MinValue"/>).
        /// </summary>
        /// <param name="customerName">
        /// Empty.
        /// </param>
        /// <param name="numPoints">
        /// 0.
        /// </param>
        /// <param name="expires">
        /// <see cref="DateTime.MinValue"/>.
        /// </param>
        public void GetLicenseInfo(out string customerName, out int numPoints, out DateTime expires)
        {
            customerName = string.Empty;
            numPoints = 0;
            expires = DateTime.MinValue;
        }

        /// <summary>
        /// Takes the alarm event of the user's session on the system: the simulated service keeps
        /// no log of its own that anything reads.
        /// </summary>
        /// <param name="userName">
        /// The user's login name.
        /// </param>
        /// <param name="systemId">
        /// The id of the system.
        /// </param>
        /// <param name="sessionId">
        /// The id of the user's session.
        /// </param>
        /// <param name="alarmCheck">
        /// 1 for an alarm check, 0 for the logout.
        /// </param>
        public void LogAlarmsForUser(string userName, int systemId, string sessionId, int alarmCheck)
        {
        }

        /// <summary>
        /// The alarms raised on the simulated system, oldest first; none for a system the data
        /// file does not hold. A system that is not available cannot be reached.
        /// </summary>
        /// <param name="systemId">
        /// The id of the system.
        /// </param>
        /// <returns>
        /// The alarms as a JSON array.
        /// </returns>
        public string GetActiveAlarms(int systemId)
        {
            return SimulatedSystems.Read(state =>
            {
                SimulatedSystem system = state.FindSystem(systemId);
                if (system != null && !system.Available)
                {
                    throw new InvalidOperationException("The device service cannot reach system " + systemId + ".");
                }

                var alarms = new JArray();
                foreach (SimulatedAlarm alarm in system?.Alarms ?? new List<SimulatedAlarm>())
                {
                    SimulatedDevice device = system.FindDevice(alarm.Device);
                    alarms.Add(new JObject
                    {
                        ["priorityNumber"] = alarm.Priority,
                        ["typeNumber"] = alarm.Type,
                        ["state"] = alarm.State,
                        ["messageText"] = alarm.Message,
                        ["action"] = alarm.Action,
                        ["sourceDeviceIdentifier"] = alarm.Device.ToString(CultureInfo.InvariantCulture),
                        ["sourceDeviceName"] = device?.Name,
                        ["communicationProtocol"] = device != null && device.Properties.TryGetValue("protocol", out JToken protocol) ? (string)protocol : "BACnet",
                        ["timeCreated"] = alarm.TimeCreated.ToString("s", CultureInfo.InvariantCulture),
                        ["ackedUser"] = alarm.AckedUser,
                        ["timeAcknowledged"] = alarm.TimeAcknowledged?.ToString("s", CultureInfo.InvariantCulture),
                        ["timeReset"] = alarm.TimeReset?.ToString("s", CultureInfo.InvariantCulture)
                    });
                }

                return alarms.ToString();
            });
        }
    
        /// <summary>
        /// Makes the simulated system with the id available; a system the data file does not
        /// hold is added without devices.
        /// </summary>
        /// <param name="systemId">
        /// The id of the system.
        /// </param>
        /// <param name="error">
        /// Empty.
        /// </param>
        /// <returns>
        /// True.
        /// </returns>
        public bool ConnectSystem(int systemId, out string error)
        {
            error = string.Empty;
            SimulatedSystems.Write(state =>
            {
                SimulatedSystem system = state.FindSystem(systemId);
                if (system == null)
                {
                    system = new SimulatedSystem { Id = systemId };
                    state.Systems.Add(system);
                }

                system.Available = true;
            });
            return true;
        }

        /// <summary>
        /// Takes the simulated system with the id, with its devices and alarms, out of the state.
        /// </summary>
        /// <param name="systemId">
        /// The id of the system.
        /// </param>
        public void DisconnectSystem(int systemId)
        {
            SimulatedSystems.Write(state => state.Systems.RemoveAll(system => system.Id == systemId));
        }
    
        /// <summary>
        /// The objects of the simulated system's devices; an object's type is its "objectType"
        /// property, null when it has none.
        /// </summary>
        /// <param name="systemId">
        /// The id of the system.
        /// </param>
        /// <returns>
        /// The objects as JSON.
        /// </returns>
        public string GetObjectDescriptors(int systemId)
        {
            return SimulatedSystems.Read(state =>
            {
                var objects = new Newtonsoft.Json.Linq.JArray();
                SimulatedSystem system = state.FindSystem(systemId);
                foreach (SimulatedDevice device in system?.Devices ?? new System.Collections.Generic.List<SimulatedDevice>())
                {
                    foreach (SimulatedObject item in device.Objects)
                    {
                        objects.Add(new Newtonsoft.Json.Linq.JObject
                        {
                            ["device"] = device.Instance,
                            ["deviceName"] = device.Name,
                            ["mnemonic"] = item.Mnemonic,
                            ["name"] = item.Name,
                            ["objectType"] = item.Get<int?>("objectType")
                        });
                    }
                }

                return objects.ToString();
            });
        }
    }
}
