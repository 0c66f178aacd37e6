// Part of the stand-in for the device service (see Webview.cs): the points of points reports,
// read from and written to the objects of the simulated systems (SimulatedSystems). An object's
// live data are its properties "value", "units", "manual", "timedOverride", "priorityArray" and
// "relinquishDefault"; binary and multi-state objects name their states in "stateText" (binary
// objects default to "Off", "On"). Changes are written at once; what a save did is kept by its
// process id until it is deleted.

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace RCWebviewServiceLib
{
    /// <summary>
    /// The device service: points reports.
    /// </summary>
    public partial class Webview
    {
        /// <summary>
        /// The points of each save, by process id: mnemonic, state and error.
        /// </summary>
        private static readonly ConcurrentDictionary<string, List<PRPoint>> PointSaves = new ConcurrentDictionary<string, List<PRPoint>>();

        /// <summary>
        /// Starts watching the points of the report: the system must be reached.
        /// </summary>
        public void AddPointsReport(int systemId, string mne, PRPointCollection points)
        {
            SimulatedSystems.Read(state => Webview.Reach(state, systemId));
        }

        /// <summary>
        /// Fills the points (given by mnemonic) with their objects' live data.
        /// </summary>
        public void GetPointsReport(int systemId, string mne, ref PRPointCollection points)
        {
            PRPointCollection read = points;
            SimulatedSystems.Read(state =>
            {
                SimulatedSystem system = Webview.Reach(state, systemId);
                foreach (PRPoint point in read.Items)
                {
                    Webview.ReadPoint(system, point, pSetPointsState.pSaved);
                }

                return read;
            });
        }

        /// <summary>
        /// Writes the points' changes (the fields of their change bits) to their objects, and
        /// keeps what was done under the process id.
        /// </summary>
        public void SetPoints(int systemId, string mne, PRPointCollection points, string processId)
        {
            List<PRPoint> saved = SimulatedSystems.Write(state =>
            {
                SimulatedSystem system = Webview.Reach(state, systemId);
                return points.Items.Select(point => Webview.WritePoint(system, point)).ToList();
            });
            Webview.PointSaves[processId] = saved;
        }

        /// <summary>
        /// The points of the save with their objects' live data now and what the save did; none
        /// for an unknown save.
        /// </summary>
        public PRPointCollection SetPointsStatus(int systemId, string mne, string processId)
        {
            var points = new PRPointCollection();
            if (Webview.PointSaves.TryGetValue(processId ?? string.Empty, out List<PRPoint> saved))
            {
                SimulatedSystems.Read(state =>
                {
                    SimulatedSystem system = Webview.Reach(state, systemId);
                    saved.ForEach(point => points.Add(Webview.ReadPoint(system, new PRPoint { Mne = point.Mne, Error = point.Error }, point.State)));
                    return points;
                });
            }

            return points;
        }

        /// <summary>
        /// Forgets the save.
        /// </summary>
        public void DeleteSetPointStatus(int systemId, string mne, string processId)
        {
            Webview.PointSaves.TryRemove(processId ?? string.Empty, out _);
        }

        /// <summary>
        /// Writes the point's changes to its object.
        /// </summary>
        public void UpdateGroupPoint(int systemId, string groupMnemonic, PRPoint point)
        {
            PRPoint written = SimulatedSystems.Write(state => Webview.WritePoint(Webview.Reach(state, systemId), point));
            if (written.State == pSetPointsState.pError)
            {
                throw new InvalidOperationException(written.Error);
            }
        }

        private static PRPoint ReadPoint(SimulatedSystem system, PRPoint point, pSetPointsState state)
        {
            SimulatedObject item = system.FindObject(point.Mne);
            point.State = item == null ? pSetPointsState.pError : state;
            if (item == null)
            {
                point.Error = "The object " + point.Mne + " is not reached.";
                return point;
            }

            point.ObjectType = Webview.Kind(item.Mnemonic);
            point.Description = item.Description ?? string.Empty;
            point.BACnet = Webview.ParseMnemonic(item.Mnemonic, out _, out string type, out _);
            point.Unit = item.Get<string>("units") ?? string.Empty;
            point.Manual = item.Get<bool>("manual");
            point.TimedOverride = item.Get<int?>("timedOverride") ?? 0;
            point.SupportsTimedOverride = !type.EndsWith("I", StringComparison.Ordinal);
            JArray priorities = item.Get<JArray>("priorityArray");
            int active = priorities?.ToList().FindIndex(slot => slot.Type != JTokenType.Null) ?? -1;
            point.Priority = priorities == null ? 0 : active < 0 ? 16 : active + 1;
            List<string> states = Webview.States(item);
            states.ForEach(name => point.Values.Add(new PRValue { Name = name }));
            string value = item.Get<string>("value");
            point.Value = point.ObjectType == "analog" || !int.TryParse(value, out int number) ? value
                : states.ElementAtOrDefault(point.ObjectType == "binary" ? number : number - 1) ?? value;
            return point;
        }

        private static PRPoint WritePoint(SimulatedSystem system, PRPoint point)
        {
            var result = new PRPoint { Mne = point.Mne, State = pSetPointsState.pSaved };
            SimulatedObject item = system.FindObject(point.Mne);
            if (item == null)
            {
                result.State = pSetPointsState.pError;
                result.Error = "The object " + point.Mne + " is not reached.";
                return result;
            }

            JArray priorities = item.Get<JArray>("priorityArray");
            if ((point.ChangeBits & 2) != 0)
            {
                string kind = Webview.Kind(item.Mnemonic);
                string value = kind == "analog" || !int.TryParse(point.Value, out int position) ? point.Value
                    : (kind == "binary" ? position : position + 1).ToString(CultureInfo.InvariantCulture);
                Webview.Command(item, priorities, value);
            }

            if ((point.ChangeBits & 4) != 0)
            {
                item.Set("manual", point.Manual);
                if (!point.Manual)
                {
                    Webview.Command(item, priorities, null);
                }
            }

            if ((point.ChangeBits & 1) != 0 && point.TimedOverride >= 0)
            {
                item.Set("timedOverride", point.TimedOverride);
            }

            return result;
        }

        /// <summary>
        /// Sets the value by hand: at the manual operator's priority (8) of a commandable object,
        /// whose value is then the one of its highest priority in force; null relinquishes it.
        /// </summary>
        private static void Command(SimulatedObject item, JArray priorities, string value)
        {
            if (priorities == null)
            {
                if (value != null)
                {
                    item.Set("value", value);
                }

                return;
            }

            priorities[7] = value == null ? JValue.CreateNull() : (JToken)value;
            item.Properties["priorityArray"] = priorities;
            item.Set("value", (string)priorities.FirstOrDefault(slot => slot.Type != JTokenType.Null) ?? item.Get<string>("relinquishDefault"));
        }

        private static string Kind(string mnemonic)
        {
            Webview.ParseMnemonic(mnemonic, out _, out string type, out _);
            return type.StartsWith("B", StringComparison.Ordinal) ? "binary" : type.StartsWith("M", StringComparison.Ordinal) ? "multi-state" : "analog";
        }

        private static List<string> States(SimulatedObject item)
        {
            string kind = Webview.Kind(item.Mnemonic);
            List<string> states = item.Get<List<string>>("stateText");
            return kind == "analog" ? new List<string>() : states ?? (kind == "binary" ? new List<string> { "Off", "On" } : new List<string>());
        }
    }
}
