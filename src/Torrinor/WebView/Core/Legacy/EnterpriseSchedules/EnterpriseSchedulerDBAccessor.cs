namespace Torrinor.WebView.Core.Legacy.EnterpriseSchedules
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.RegularExpressions;
    using Newtonsoft.Json.Linq;
    using RCWebViewDBLibrary.Database_Accessors;
    using RCWebViewDBLibrary.Models;

    /// <summary>
    /// Reads and writes the enterprise schedules' data of the main database: their schedule trees,
    /// schedules, events, queue entries and schedule permissions. A schedule of a tree whose
    /// object is a calendar (type CAL, as in "1001CAL1") counts as a calendar.
    /// </summary>
    public static partial class EnterpriseSchedulerDBAccessor
    {
        private static readonly Regex CalendarMnemonic = new Regex(@"^\d+CAL\d+$", RegexOptions.IgnoreCase);

        /// <summary>
        /// The number of schedules (calendars left out) in the enterprise schedule's tree.
        /// </summary>
        public static int GetSchedulesCountForES(int enterpriseScheduleId)
        {
            return GetTreeSchedules(enterpriseScheduleId).Count(schedule => !IsCalendar(schedule.ScheduleBacnetMne));
        }

        /// <summary>
        /// The number of calendars in the enterprise schedule's tree.
        /// </summary>
        public static int GetCountCalendarsForES(int enterpriseScheduleId)
        {
            return GetTreeSchedules(enterpriseScheduleId).Count(schedule => IsCalendar(schedule.ScheduleBacnetMne));
        }

        /// <summary>
        /// The schedules and calendars in the enterprise schedule's tree, once each.
        /// </summary>
        public static List<Schedule> GetTreeSchedules(int enterpriseScheduleId)
        {
            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                return (from tree in databaseAccessor.GetTable<ScheduleTree>()
                        join schedule in databaseAccessor.GetTable<Schedule>() on tree.ScheduleId equals schedule.Id
                        where tree.EnterpriseScheduleId == enterpriseScheduleId
                        orderby tree.Id
                        select schedule).ToList().GroupBy(schedule => schedule.Id).Select(group => group.First()).ToList();
            }
        }

        /// <summary>
        /// Whether the mnemonic names a calendar object.
        /// </summary>
        public static bool IsCalendar(string mnemonic)
        {
            return CalendarMnemonic.IsMatch(mnemonic ?? string.Empty);
        }

        /// <summary>
        /// The name of the system's schedule with the mnemonic: its label, else its object's
        /// descriptor, else the mnemonic.
        /// </summary>
        public static string GetScheduleNameByMne(string mnemonic, int systemId)
        {
            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                return databaseAccessor.GetTable<Schedule>().Where(schedule => schedule.SystemId == systemId && schedule.ScheduleBacnetMne == mnemonic).Select(schedule => schedule.Label).FirstOrDefault()
                    ?? databaseAccessor.GetTable<Descriptor>().Where(descriptor => descriptor.SystemId == systemId && descriptor.Mne == mnemonic).Select(descriptor => descriptor.Name).FirstOrDefault()
                    ?? mnemonic;
            }
        }

        /// <summary>
        /// The name of the schedule with the id; null when there is none.
        /// </summary>
        public static string GetScheduleName(int scheduleId)
        {
            EnterpriseScheduleTreeNode schedule = GetSchedule(scheduleId);
            return schedule == null ? null : GetScheduleNameByMne(schedule.Mnemonic, schedule.SystemId);
        }

        /// <summary>
        /// The schedule with the id; null when there is none.
        /// </summary>
        public static EnterpriseScheduleTreeNode GetSchedule(int scheduleId)
        {
            Schedule schedule = GetScheduleById(scheduleId);
            return schedule == null ? null : new EnterpriseScheduleTreeNode { SystemId = schedule.SystemId ?? 0, Mnemonic = schedule.ScheduleBacnetMne };
        }

        /// <summary>
        /// The id of the system's schedule with the mnemonic; -1 when there is none.
        /// </summary>
        public static int GetSchedId(string mnemonic, int systemId)
        {
            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                return databaseAccessor.GetTable<Schedule>().Where(schedule => schedule.SystemId == systemId && schedule.ScheduleBacnetMne == mnemonic).Select(schedule => (int?)schedule.Id).FirstOrDefault() ?? -1;
            }
        }

        /// <summary>
        /// The ids of the schedules in the enterprise schedule's tree.
        /// </summary>
        public static List<int> GetScheduleIdsForEnterpriseSchedule(int enterpriseScheduleId)
        {
            return GetTreeSchedules(enterpriseScheduleId).Select(schedule => schedule.Id).ToList();
        }

        /// <summary>
        /// The blocks the schedule is in.
        /// </summary>
        public static List<int> GetBlocksForSchedule(int scheduleId)
        {
            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                return databaseAccessor.GetTable<ScheduleBlockMap>().Where(map => map.ScheduleId == scheduleId).Select(map => map.BlockId).Distinct().ToList();
            }
        }

        /// <summary>
        /// Empties the enterprise schedule's tree.
        /// </summary>
        /// <returns>
        /// 200.
        /// </returns>
        public static int DeleteScheduleTrees(int enterpriseScheduleId)
        {
            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                var trees = databaseAccessor.GetTable<ScheduleTree>();
                trees.DeleteAllOnSubmit(trees.Where(tree => tree.EnterpriseScheduleId == enterpriseScheduleId));
                databaseAccessor.SubmitChanges();
                return 200;
            }
        }

        /// <summary>
        /// Sets the status of the schedule's queue entry, if it has one.
        /// </summary>
        public static void SetQueueEntryStatus(int scheduleId, int status, string error)
        {
            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                foreach (EnterpriseScheduleQueue entry in databaseAccessor.GetTable<EnterpriseScheduleQueue>().Where(queued => queued.ScheduleId == scheduleId))
                {
                    entry.Status = status;
                    entry.Error = error;
                }

                databaseAccessor.SubmitChanges();
            }
        }

        /// <summary>
        /// Takes every event off the schedule.
        /// </summary>
        public static void DeleteScheduleEventsForSched(int scheduleId)
        {
            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                var scheduleEvents = databaseAccessor.GetTable<ScheduleEvent>();
                scheduleEvents.DeleteAllOnSubmit(scheduleEvents.Where(scheduleEvent => scheduleEvent.ScheduleId == scheduleId));
                databaseAccessor.SubmitChanges();
            }
        }

        /// <summary>
        /// An event keeps the schedule it was made on only while it is on that schedule.
        /// </summary>
        public static void ResetOriginatingSchedules()
        {
            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                var scheduleEvents = databaseAccessor.GetTable<ScheduleEvent>();
                foreach (Event orphan in databaseAccessor.GetTable<Event>().Where(item => item.OriginatingScheduleId != null
                    && !scheduleEvents.Any(scheduleEvent => scheduleEvent.EventId == item.Id && scheduleEvent.ScheduleId == item.OriginatingScheduleId)))
                {
                    orphan.OriginatingScheduleId = null;
                }

                databaseAccessor.SubmitChanges();
            }
        }

        /// <summary>
        /// Deletes the events that are on no schedule, with their times.
        /// </summary>
        public static void CleanUpEmptyEvents()
        {
            DeleteEvents(databaseAccessor => databaseAccessor.GetTable<Event>().Where(item => !databaseAccessor.GetTable<ScheduleEvent>().Any(scheduleEvent => scheduleEvent.EventId == item.Id)));
        }

        /// <summary>
        /// Deletes the events that have no times, and takes them off their schedules.
        /// </summary>
        public static void CleanUpEmptyTimeEvents()
        {
            DeleteEvents(databaseAccessor => databaseAccessor.GetTable<Event>().Where(item => !databaseAccessor.GetTable<EventTimeValue>().Any(time => time.EventId == item.Id)));
        }

        /// <summary>
        /// The schedules of the enterprise schedule's tree, each with whether the role may change
        /// it ("permitted").
        /// </summary>
        public static List<JObject> GetRoleSchedulesPermission(int roleId, int enterpriseScheduleId)
        {
            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                var permitted = new HashSet<int>(databaseAccessor.GetTable<RoleSchedulePermission>().Where(permission => permission.RoleId == roleId).Select(permission => permission.ScheduleId));
                return GetTreeSchedules(enterpriseScheduleId).Select(schedule => ScheduleJson(schedule, permitted.Contains(schedule.Id))).ToList();
            }
        }

        /// <summary>
        /// Lets the users change exactly the given schedules of the enterprise schedule. A user
        /// loses his roles that let him change a schedule of it not given.
        /// </summary>
        /// <param name="userIds">The users.</param>
        /// <param name="enterpriseScheduleId">The enterprise schedule.</param>
        /// <param name="scheduleIds">The schedules; null for none.</param>
        /// <param name="confirmPending">True to change nothing and only name the users who would lose a role.</param>
        /// <param name="usersBeingDroppedFromRoles">Receives "user (role)" for each role a user loses.</param>
        /// <returns>"errStatus" 200 and "errMSG".</returns>
        public static JObject UpdateUserSchedulesPermission(int[] userIds, int enterpriseScheduleId, int[] scheduleIds, bool confirmPending, HashSet<string> usersBeingDroppedFromRoles)
        {
            List<int> treeScheduleIds = GetScheduleIdsForEnterpriseSchedule(enterpriseScheduleId);
            List<int> granted = (scheduleIds ?? new int[0]).Intersect(treeScheduleIds).ToList();
            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                foreach (int userId in userIds ?? new int[0])
                {
                    Users user = databaseAccessor.GetTable<Users>().FirstOrDefault(row => row.Id == userId);
                    var lostRoles = (from userRole in databaseAccessor.GetTable<UserRole>()
                                     join role in databaseAccessor.GetTable<Role>() on userRole.RoleId equals role.Id
                                     where userRole.UserId == userId && databaseAccessor.GetTable<RoleSchedulePermission>().Any(permission => permission.RoleId == role.Id
                                         && treeScheduleIds.Contains(permission.ScheduleId) && !granted.Contains(permission.ScheduleId))
                                     select new { userRole, role.Name }).ToList();
                    foreach (var lost in lostRoles)
                    {
                        usersBeingDroppedFromRoles.Add((string.IsNullOrEmpty(user?.Name) ? user?.UserID : user.Name) + " (" + lost.Name + ")");
                    }

                    if (!confirmPending)
                    {
                        var permissions = databaseAccessor.GetTable<UserSchedulePermission>();
                        permissions.DeleteAllOnSubmit(permissions.Where(permission => permission.UserId == userId && treeScheduleIds.Contains(permission.ScheduleId)));
                        permissions.InsertAllOnSubmit(granted.Select(scheduleId => new UserSchedulePermission { UserId = userId, ScheduleId = scheduleId }));
                        databaseAccessor.GetTable<UserRole>().DeleteAllOnSubmit(lostRoles.Select(lost => lost.userRole));
                        databaseAccessor.SubmitChanges();
                    }
                }
            }

            return new JObject { ["errStatus"] = 200, ["errMSG"] = "Success." };
        }

        /// <summary>
        /// Lets the users of the roles change exactly the given schedules of the enterprise
        /// schedule.
        /// </summary>
        /// <returns>"errStatus" 200 and "errMSG".</returns>
        public static JObject UpdateRoleSchedulesPermission(int[] roleIds, int enterpriseScheduleId, int[] scheduleIds)
        {
            List<int> treeScheduleIds = GetScheduleIdsForEnterpriseSchedule(enterpriseScheduleId);
            List<int> granted = (scheduleIds ?? new int[0]).Intersect(treeScheduleIds).ToList();
            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                var permissions = databaseAccessor.GetTable<RoleSchedulePermission>();
                foreach (int roleId in roleIds ?? new int[0])
                {
                    permissions.DeleteAllOnSubmit(permissions.Where(permission => permission.RoleId == roleId && treeScheduleIds.Contains(permission.ScheduleId)));
                    permissions.InsertAllOnSubmit(granted.Select(scheduleId => new RoleSchedulePermission { RoleId = roleId, ScheduleId = scheduleId }));
                }

                databaseAccessor.SubmitChanges();
            }

            return new JObject { ["errStatus"] = 200, ["errMSG"] = "Success." };
        }

        /// <summary>
        /// A schedule as the permission lists show it.
        /// </summary>
        internal static JObject ScheduleJson(Schedule schedule, bool permitted)
        {
            return new JObject
            {
                ["id"] = schedule.Id,
                ["name"] = GetScheduleNameByMne(schedule.ScheduleBacnetMne, schedule.SystemId ?? 0),
                ["systemId"] = schedule.SystemId,
                ["mnemonic"] = schedule.ScheduleBacnetMne,
                ["permitted"] = permitted
            };
        }

        /// <summary>
        /// Deletes the events the query finds, their times first and then their places on
        /// schedules.
        /// </summary>
        private static void DeleteEvents(System.Func<IDatabaseAccessor, IQueryable<Event>> find)
        {
            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                List<int> eventIds = find(databaseAccessor).Select(item => item.Id).ToList();
                var times = databaseAccessor.GetTable<EventTimeValue>();
                var scheduleEvents = databaseAccessor.GetTable<ScheduleEvent>();
                times.DeleteAllOnSubmit(times.Where(time => eventIds.Contains(time.EventId)));
                scheduleEvents.DeleteAllOnSubmit(scheduleEvents.Where(scheduleEvent => eventIds.Contains(scheduleEvent.EventId)));
                databaseAccessor.SubmitChanges();
                databaseAccessor.GetTable<Event>().DeleteAllOnSubmit(databaseAccessor.GetTable<Event>().Where(item => eventIds.Contains(item.Id)));
                databaseAccessor.SubmitChanges();
            }
        }
    }
}
