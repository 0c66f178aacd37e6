namespace Torrinor.WebView.Core.Legacy.EnterpriseSchedules
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Newtonsoft.Json.Linq;
    using RCWebViewDBLibrary.Database_Accessors;
    using RCWebViewDBLibrary.Models;
    using RCWebviewServiceLib;
    using Torrinor.BusinessDomains.Users.Permissions;
    using Torrinor.WebView.Core.Legacy.EnterpriseSchedules.Utilities;

    /// <summary>
    /// The events of an enterprise schedule (see EnterpriseScheduleEvent for their JSON): read for
    /// a period, made and changed as the schedule pages send them, checked for overlaps, and put
    /// on and taken off its schedules.
    /// </summary>
    public partial class SchedulesManager
    {
        public SchedulesManager(IUserPermissions userPermissions, int enterpriseScheduleId, string sitePath)
            : this(0, enterpriseScheduleId, sitePath)
        {
            this.userPermissions = userPermissions;
        }

        /// <summary>
        /// A manager of the given schedules of the enterprise schedule.
        /// </summary>
        public SchedulesManager(int enterpriseScheduleId, IUserPermissions userPermissions, string sitePath, int[] scheduleIds)
            : this(userPermissions, enterpriseScheduleId, sitePath)
        {
            this.SchedulePriority = new SchedulePriority(scheduleIds);
        }

        /// <summary>
        /// What a request does with an event: its "action" ("new", "update", "delete"); without
        /// one, an event whose id is not yet a number is new.
        /// </summary>
        public enum ACTION_EVENT
        {
            New,
            Update,
            Delete,
        }

        /// <summary>
        /// Gets the priorities of the manager's schedules.
        /// </summary>
        public SchedulePriority SchedulePriority { get; } = new SchedulePriority(null);

        public static ACTION_EVENT GetEventAction(JObject singleEvent)
        {
            string action = (string)singleEvent["action"];
            if (Enum.TryParse(action, true, out ACTION_EVENT parsed))
            {
                return parsed;
            }

            return singleEvent["eventId"]?.Type == JTokenType.Integer ? ACTION_EVENT.Update : ACTION_EVENT.New;
        }

        /// <summary>
        /// The schedules shown (the schedule with the id, the schedules of the block with the id,
        /// or with id 0 every schedule of the tree) and the events on them that take place in the
        /// period: {"schedules": [{id, label, mnemonic, systemId}], "events": [...]}. The events
        /// are those of the database, which the schedules' controllers are written from.
        /// </summary>
        public JObject GetSchedules(int id, DateTime start, DateTime end, bool isBlockGroup, bool updateIfDifferent)
        {
            List<Schedule> schedules = EnterpriseSchedulerDBAccessor.GetTreeSchedules(this.EntId);
            if (id != 0)
            {
                HashSet<int> shown = isBlockGroup ? EnterpriseSchedulerDBAccessor.GetUniqueSchedulesInBlock(id) : new HashSet<int> { id };
                schedules = schedules.Where(schedule => shown.Contains(schedule.Id)).ToList();
            }

            var scheduleIds = new HashSet<int>(schedules.Select(schedule => schedule.Id));
            var events = EnterpriseSchedulerDBAccessor.GetAllEventsInEnterpriseSchedule(this.EntId)
                .Where(item => item.Schedules.Any(scheduleIds.Contains) && item.Days(start, end).Any());
            return new JObject
            {
                ["schedules"] = new JArray(schedules.Select(schedule => new JObject { ["id"] = schedule.Id, ["label"] = schedule.Label, ["mnemonic"] = schedule.ScheduleBacnetMne, ["systemId"] = schedule.SystemId })),
                ["events"] = JArray.FromObject(events)
            };
        }

        /// <summary>
        /// Makes the new events of the request and writes the changed ones (their times too); the
        /// new events get their ids in the request.
        /// </summary>
        /// <returns>
        /// The ids of the new events.
        /// </returns>
        public List<int> UpdateEvents(ref JArray events)
        {
            var newEventIds = new List<int>();
            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                foreach (JObject singleEvent in events.OfType<JObject>())
                {
                    ACTION_EVENT action = GetEventAction(singleEvent);
                    if (action == ACTION_EVENT.Delete)
                    {
                        continue;
                    }

                    EnterpriseScheduleEvent item = ParseEvent(singleEvent);
                    Event row = action == ACTION_EVENT.New ? new Event { EnterpriseScheduleId = this.EntId } : databaseAccessor.GetTable<Event>().First(existing => existing.Id == item.Id);
                    row.Name = item.Name;
                    row.StartDate = item.Start;
                    row.EndDate = item.End ?? item.Start;
                    row.RecurrenceType = item.Rp.Type;
                    row.Days = string.Join(",", item.Rp.Days);
                    row.Priority = item.Priority;
                    if (action == ACTION_EVENT.New)
                    {
                        databaseAccessor.GetTable<Event>().InsertOnSubmit(row);
                    }

                    databaseAccessor.SubmitChanges();
                    var times = databaseAccessor.GetTable<EventTimeValue>();
                    times.DeleteAllOnSubmit(times.Where(time => time.EventId == row.Id));
                    times.InsertAllOnSubmit(item.Tvs.List.Select(time => new EventTimeValue { EventId = row.Id, Time = time.Time, Value = time.Value }));
                    databaseAccessor.SubmitChanges();
                    if (action == ACTION_EVENT.New)
                    {
                        singleEvent["eventId"] = row.Id;
                        newEventIds.Add(row.Id);
                    }
                }
            }

            return newEventIds;
        }

        /// <summary>
        /// The events of the request that overlap the existing event (another one), on each
        /// schedule both are on.
        /// </summary>
        public IEnumerable<OverlappedEventResult> ScheduleEventsOverlapped(JObject request, EnterpriseScheduleEvent existingEvent)
        {
            foreach (JObject singleEvent in (request["events"] as JArray ?? new JArray()).OfType<JObject>())
            {
                EnterpriseScheduleEvent item = ParseEvent(singleEvent);
                if (item.Id != existingEvent.Id && item.Overlaps(existingEvent))
                {
                    foreach (int scheduleId in existingEvent.Schedules.Intersect(item.Schedules))
                    {
                        yield return new OverlappedEventResult { Id = scheduleId, IsBlock = false, Data = JObject.FromObject(existingEvent) };
                    }
                }
            }
        }

        /// <summary>
        /// Gives the events of a new group (a group id that is not yet a number) the group of
        /// the first of them, its id.
        /// </summary>
        public void AssignNewGroups(ref JObject request)
        {
            var groups = new Dictionary<string, int>();
            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                foreach (JObject singleEvent in (request["events"] as JArray ?? new JArray()).OfType<JObject>().Where(item => item["groupId"] != null && item["groupId"].Type == JTokenType.String && item["eventId"]?.Type == JTokenType.Integer))
                {
                    int eventId = (int)singleEvent["eventId"];
                    if (!groups.TryGetValue((string)singleEvent["groupId"], out int groupId))
                    {
                        groups[(string)singleEvent["groupId"]] = groupId = eventId;
                    }

                    singleEvent["groupId"] = groupId;
                    databaseAccessor.GetTable<Event>().First(item => item.Id == eventId).GroupId = groupId;
                }

                databaseAccessor.SubmitChanges();
            }
        }

        /// <summary>
        /// The schedule the event originates from: the one it was made on while it is among the
        /// schedules given, else the first of them, which it then originates from.
        /// </summary>
        public int GetOriginatingScheduleId(int eventId, int[] scheduleIds, int enterpriseScheduleId, bool reset)
        {
            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                Event row = databaseAccessor.GetTable<Event>().First(item => item.Id == eventId);
                if (reset || row.OriginatingScheduleId == null || !scheduleIds.Contains(row.OriginatingScheduleId.Value))
                {
                    row.OriginatingScheduleId = scheduleIds.FirstOrDefault();
                    databaseAccessor.SubmitChanges();
                }

                return row.OriginatingScheduleId.Value;
            }
        }

        public EnterpriseScheduleEvent GetScheduleEvent(int eventId)
        {
            return EnterpriseSchedulerDBAccessor.GetEventById(eventId);
        }

        /// <summary>
        /// Puts the event on the schedule (or with Delete takes it off), whether its controller
        /// is reached or not; an event without a priority takes the schedule's lowest free one.
        /// </summary>
        /// <returns>
        /// False, with the error, when the schedule's controller cannot be reached.
        /// </returns>
        public bool UpdateSchedule(JToken singleEvent, Schedule schedule, int sourceSchedule, ACTION_EVENT action, ref string error, ref string errorDetails, string userName)
        {
            int eventId = (int)singleEvent["eventId"];
            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                var scheduleEvents = databaseAccessor.GetTable<ScheduleEvent>();
                List<ScheduleEvent> onSchedule = scheduleEvents.Where(item => item.ScheduleId == schedule.Id && item.EventId == eventId).ToList();
                Event row = databaseAccessor.GetTable<Event>().First(item => item.Id == eventId);
                if (action == ACTION_EVENT.Delete)
                {
                    scheduleEvents.DeleteAllOnSubmit(onSchedule);
                }
                else
                {
                    if (!onSchedule.Any())
                    {
                        scheduleEvents.InsertOnSubmit(new ScheduleEvent { ScheduleId = schedule.Id, EventId = eventId });
                    }

                    row.Priority = row.Priority > 0 ? row.Priority : this.SchedulePriority.FreePriority(schedule.Id);
                    row.OriginatingScheduleId = row.OriginatingScheduleId ?? sourceSchedule;
                }

                databaseAccessor.SubmitChanges();
            }

            if (!new Webview().GetScheduleDataType(schedule.SystemId ?? 0, schedule.ScheduleBacnetMne, out int dataType, out string reason))
            {
                error = errorDetails = reason;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reads the schedule's object on its controller (its data type tells it is reached).
        /// </summary>
        public EnterpriseScheduleResult UpdateScheduleDetails(int systemId, int scheduleId, string mnemonic)
        {
            bool read = new Webview().GetScheduleDataType(systemId, mnemonic, out int dataType, out string error);
            return new EnterpriseScheduleResult
            {
                BlockID = scheduleId,
                Label = EnterpriseSchedulerDBAccessor.GetScheduleById(scheduleId)?.Label,
                ScheduleMne = mnemonic,
                SystemId = systemId,
                HasError = !read,
                Error = read ? string.Empty : error,
                Status = read ? (int)StatusCode.Success_200 : (int)StatusCode.Error_508
            };
        }

        /// <summary>
        /// The event of the request; an id that is not yet a number is left out.
        /// </summary>
        private static EnterpriseScheduleEvent ParseEvent(JObject singleEvent)
        {
            var copy = (JObject)singleEvent.DeepClone();
            if (copy["eventId"]?.Type != JTokenType.Integer)
            {
                copy.Remove("eventId");
            }

            if (copy["groupId"]?.Type != JTokenType.Integer)
            {
                copy.Remove("groupId");
            }

            return copy.ToObject<EnterpriseScheduleEvent>();
        }
    }
}
