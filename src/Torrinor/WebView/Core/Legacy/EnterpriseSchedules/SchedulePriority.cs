namespace Torrinor.WebView.Core.Legacy.EnterpriseSchedules
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using RCWebViewDBLibrary.Database_Accessors;
    using RCWebViewDBLibrary.Models;

    /// <summary>
    /// The BACnet priorities (1 highest to 16) that the events of some schedules use, which an
    /// event written to a schedule without a priority of its own takes the lowest free one of.
    /// </summary>
    public class SchedulePriority
    {
        private readonly int[] scheduleIds;

        private Dictionary<int, HashSet<int>> priorities;

        public SchedulePriority(int[] scheduleIds)
        {
            this.scheduleIds = scheduleIds ?? new int[0];
        }

        /// <summary>
        /// Reads the priorities the events of the schedules use.
        /// </summary>
        public void BuildSchedulePriorityMap()
        {
            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                this.priorities = this.scheduleIds.Distinct().ToDictionary(
                    scheduleId => scheduleId,
                    scheduleId => new HashSet<int>(from scheduleEvent in databaseAccessor.GetTable<ScheduleEvent>()
                                                   join item in databaseAccessor.GetTable<Event>() on scheduleEvent.EventId equals item.Id
                                                   where scheduleEvent.ScheduleId == scheduleId
                                                   select item.Priority));
            }
        }

        /// <summary>
        /// The lowest priority no event of the schedule uses (16 when all are used); the map must
        /// have been built.
        /// </summary>
        public int FreePriority(int scheduleId)
        {
            if (this.priorities == null)
            {
                throw new InvalidOperationException("The schedule priority map is not built.");
            }

            HashSet<int> used = this.priorities.TryGetValue(scheduleId, out HashSet<int> found) ? found : new HashSet<int>();
            int free = Enumerable.Range(1, 16).Reverse().FirstOrDefault(priority => !used.Contains(priority));
            used.Add(free == 0 ? 16 : free);
            return free == 0 ? 16 : free;
        }
    }
}
