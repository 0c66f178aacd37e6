// Stands in for the client of the navigation-group live-data service (a WCF service of the
// product that relays reads and writes of objects' values to the panels; its proxy is not part of
// the code). This client reads and writes the objects of the device-service stand-in
// (SimulatedSystems) itself. An object's properties hold its live data: "value", "units",
// "manual", "timedOverride", "relinquishDefault" and, for a commandable object, "priorityArray"
// (16 slots, null where relinquished), whose value in force is the present "value".
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using RCWebviewServiceLib;
using Torrinor.Communications.WCF.Contracts;

namespace Torrinor.Communications.WCF.Proxies.NavigationGroups
{
    /// <summary>
    /// A client of the navigation-group live-data service.
    /// </summary>
    public class NavigationGroupsLiveDataClient : IDisposable
    {
        /// <summary>
        /// The object's live data; null when the object or its system is not reached.
        /// </summary>
        public PRPointDataContract ReadPoint(int systemId, string mnemonic)
        {
            return SimulatedSystems.Read(state =>
            {
                SimulatedObject item = NavigationGroupsLiveDataClient.Find(state, systemId, mnemonic);
                return item == null ? null : new PRPointDataContract
                {
                    SystemId = systemId,
                    Mnemonic = item.Mnemonic,
                    Name = item.Name,
                    Value = item.Get<string>("value"),
                    Units = item.Get<string>("units"),
                    Manual = item.Get<bool>("manual"),
                    TimedOverride = item.Get<int?>("timedOverride"),
                    PriorityArray = item.Get<string[]>("priorityArray"),
                    RelinquishDefault = item.Get<string>("relinquishDefault")
                };
            });
        }

        /// <summary>
        /// Writes the value at the priority; an object without a priority array takes the value
        /// itself, set by hand when written at the manual operator's priority (8).
        /// </summary>
        public string WritePoint(int systemId, string mnemonic, string value, byte priority, int? timedOverride)
        {
            return NavigationGroupsLiveDataClient.Change(systemId, mnemonic, item =>
            {
                JArray priorities = item.Get<JArray>("priorityArray");
                if (priorities == null)
                {
                    item.Set("value", value);
                    item.Set("manual", priority == 8);
                }
                else
                {
                    priorities[priority - 1] = value;
                    NavigationGroupsLiveDataClient.Command(item, priorities);
                }

                item.Set("timedOverride", timedOverride);
            });
        }

        /// <summary>
        /// Relinquishes the priorities; an object without a priority array returns to automatic.
        /// </summary>
        public string RelinquishPriorities(int systemId, string mnemonic, IEnumerable<byte> priorities)
        {
            return NavigationGroupsLiveDataClient.Change(systemId, mnemonic, item =>
            {
                JArray slots = item.Get<JArray>("priorityArray");
                if (slots == null)
                {
                    item.Set("manual", false);
                    return;
                }

                foreach (byte priority in priorities)
                {
                    slots[priority - 1] = JValue.CreateNull();
                }

                NavigationGroupsLiveDataClient.Command(item, slots);
            });
        }

        public void Dispose()
        {
        }

        private static SimulatedObject Find(SimulatedState state, int systemId, string mnemonic)
        {
            SimulatedSystem system = state.FindSystem(systemId);
            return system != null && system.Available ? system.FindObject(mnemonic) : null;
        }

        private static string Change(int systemId, string mnemonic, Action<SimulatedObject> change)
        {
            return SimulatedSystems.Write(state =>
            {
                SimulatedObject item = NavigationGroupsLiveDataClient.Find(state, systemId, mnemonic);
                if (item == null)
                {
                    return "The object is not reached";
                }

                change(item);
                return null;
            });
        }

        /// <summary>
        /// Stores the priority array and takes the value of its highest priority in force, or the
        /// relinquish default.
        /// </summary>
        private static void Command(SimulatedObject item, JArray priorities)
        {
            item.Properties["priorityArray"] = priorities;
            JToken active = priorities.FirstOrDefault(slot => slot.Type != JTokenType.Null);
            item.Properties["value"] = active ?? item.Get<JToken>("relinquishDefault") ?? JValue.CreateNull();
        }
    }
}
