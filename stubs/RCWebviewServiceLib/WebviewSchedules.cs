// Part of the stand-in for the device service (see Webview.cs): the members that read and reset
// the schedule objects of the simulated systems (SimulatedSystems). A schedule object keeps its
// data type in the property "scheduleDataType", its weekly schedule in "weeklySchedule" and its
// exceptions in "exceptionSchedule" (each entry with its "date", "yyyy-MM-dd").

using System;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace RCWebviewServiceLib
{
    /// <summary>
    /// The device service: schedule objects.
    /// </summary>
    public partial class Webview
    {
        /// <summary>
        /// The data type of the values the schedule object takes; false when it cannot be read.
        /// </summary>
        public bool GetScheduleDataType(int systemId, string mnemonic, out int dataType, out string error)
        {
            int type = 0;
            string text = null;
            bool read = SimulatedSystems.Read(state =>
            {
                SimulatedObject schedule = Webview.FindScheduleObject(state, systemId, mnemonic, out text);
                type = schedule?.Get<int>("scheduleDataType") ?? 0;
                return schedule != null;
            });
            dataType = type;
            error = text;
            return read;
        }

        /// <summary>
        /// Empties the schedule object's weekly and exception schedules and sets the data type of
        /// its values; false when it cannot be reached.
        /// </summary>
        public bool ResetSchedule(int systemId, string mnemonic, int dataType, out string error)
        {
            string text = null;
            bool reset = SimulatedSystems.Write(state =>
            {
                SimulatedObject schedule = Webview.FindScheduleObject(state, systemId, mnemonic, out text);
                schedule?.Set("scheduleDataType", dataType);
                schedule?.Set("weeklySchedule", new JArray());
                schedule?.Set("exceptionSchedule", new JArray());
                return schedule != null;
            });
            error = text;
            return reset;
        }

        /// <summary>
        /// Removes the exceptions dated before the day from the schedule object; false when it
        /// cannot be reached.
        /// </summary>
        /// <param name="removed">The number of exceptions removed.</param>
        public bool RemoveScheduleExceptionsBefore(int systemId, string mnemonic, DateTime day, out int removed, out string error)
        {
            string text = null;
            int count = 0;
            bool done = SimulatedSystems.Write(state =>
            {
                SimulatedObject schedule = Webview.FindScheduleObject(state, systemId, mnemonic, out text);
                JArray exceptions = schedule?.Get<JArray>("exceptionSchedule") ?? new JArray();
                JToken[] dormant = exceptions.Where(exception => DateTime.TryParse((string)exception["date"], CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date) && date < day.Date).ToArray();
                count = dormant.Length;
                schedule?.Set("exceptionSchedule", new JArray(exceptions.Except(dormant)));
                return schedule != null;
            });
            removed = count;
            error = text;
            return done;
        }

        private static SimulatedObject FindScheduleObject(SimulatedState state, int systemId, string mnemonic, out string error)
        {
            SimulatedSystem system = state.FindSystem(systemId);
            SimulatedObject schedule = system != null && system.Available ? system.FindObject(mnemonic) : null;
            error = schedule == null ? "Schedule " + mnemonic + " of system " + systemId + " cannot be reached." : null;
            return schedule;
        }
    }
}
