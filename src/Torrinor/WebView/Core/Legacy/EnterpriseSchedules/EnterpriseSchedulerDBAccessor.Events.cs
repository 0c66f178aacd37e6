namespace Torrinor.WebView.Core.Legacy.EnterpriseSchedules
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Newtonsoft.Json.Linq;
    using RCWebViewDBLibrary.Database_Accessors;
    using RCWebViewDBLibrary.Models;
    using Torrinor.WebView.Core.Legacy.EnterpriseSchedules.Queue;
    using Torrinor.WebView.Core.Legacy.EnterpriseSchedules.Utilities;

    /// <summary>
    /// The events of the enterprise schedules, the schedules they are on, and the queue of
    /// schedules written to their controllers.
    /// </summary>
    public static partial class EnterpriseSchedulerDBAccessor
    {
        /// <summary>
        /// The enterprise schedule's name and site: {errStatus, errMSG, name, siteId}.
        /// </summary>
        public static JObject GetEnterpriseScheduleName(int enterpriseScheduleId)
        {
            EnterpriseSchedule schedule = LegacyDataAccessor.GetEnterpriseSchedule(enterpriseScheduleId);
            return schedule == null
                ? new JObject { ["errStatus"] = (int)StatusCode.Error_502, ["errMSG"] = "Enterprise Schedule does not exist" }
                : new JObject { ["errStatus"] = (int)StatusCode.Success_200, ["errMSG"] = "Success", ["name"] = schedule.Name, ["siteId"] = schedule.SiteId };
        }

        /// <summary>
        /// The path of the enterprise schedule's site; empty when there is none.
        /// </summary>
        public static string GetSitePathFromEsId(int enterpriseScheduleId)
        {
            int? siteId = LegacyDataAccessor.GetEnterpriseSchedule(enterpriseScheduleId)?.SiteId;
            return siteId == null ? string.Empty : LegacyDataAccessor.GetSite(siteId.Value)?.Path ?? string.Empty;
        }

        /// <summary>
        /// The name of the system's site; empty when there is none.
        /// </summary>
        public static string GetSiteNameFromSystemId(int systemId)
        {
            Systems system = LegacyDataAccessor.GetSystem(systemId);
            return system == null ? string.Empty : LegacyDataAccessor.GetSite(system.SiteId)?.SiteName ?? string.Empty;
        }

        public static Schedule GetScheduleById(int scheduleId)
        {
            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                return databaseAccessor.GetTable<Schedule>().FirstOrDefault(schedule => schedule.Id == scheduleId);
            }
        }

        public static string GetScheduleMnemonicByScheduleId(int scheduleId)
        {
            return GetScheduleById(scheduleId)?.ScheduleBacnetMne;
        }

        /// <summary>
        /// The enterprise schedule whose tree holds the schedule; 0 when none does.
        /// </summary>
        public static int GetEnterpriseScheduleIdByScheduleId(int scheduleId)
        {
            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                return databaseAccessor.GetTable<ScheduleTree>().Where(tree => tree.ScheduleId == scheduleId).Select(tree => tree.EnterpriseScheduleId).FirstOrDefault();
            }
        }

        public static bool HasScheduleTree(int enterpriseScheduleId)
        {
            return GetTreeSchedules(enterpriseScheduleId).Any();
        }

        /// <summary>
        /// The texts of the states of a multi-state enterprise schedule.
        /// </summary>
        public static JArray GetMultiStateArray(int enterpriseScheduleId)
        {
            string states = LegacyDataAccessor.GetEnterpriseSchedule(enterpriseScheduleId)?.StateValues;
            return string.IsNullOrEmpty(states) ? new JArray() : JArray.Parse(states);
        }

        /// <summary>
        /// The cost of an hour of all the schedules of the enterprise schedule's tree.
        /// </summary>
        public static double GetTotalEnterpriseScheduleRate(int enterpriseScheduleId)
        {
            return GetTreeSchedules(enterpriseScheduleId).Sum(schedule => GetScheduleRate(schedule.Id));
        }

        /// <summary>
        /// What an hour of the schedule's after-hours events costs (in the enterprise schedule's
        /// currency), as its schedule tree row keeps it; 0 when it has no cost.
        /// </summary>
        public static double GetScheduleRate(int scheduleId)
        {
            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                return databaseAccessor.GetTable<ScheduleTree>().Where(tree => tree.ScheduleId == scheduleId).Select(tree => tree.Rate).FirstOrDefault();
            }
        }

        /// <summary>
        /// The colours the enterprise schedule's summary shows its values in: its own, else its
        /// defaults; null when it has neither.
        /// </summary>
        public static JToken GetSummaryColours(int enterpriseScheduleId)
        {
            EnterpriseSchedule schedule = LegacyDataAccessor.GetEnterpriseSchedule(enterpriseScheduleId);
            string colours = string.IsNullOrEmpty(schedule?.Colours) ? schedule?.DefaultColours : schedule.Colours;
            return string.IsNullOrEmpty(colours) ? null : JToken.Parse(colours);
        }

        /// <summary>
        /// The schedules in the block and in every block under it, each once.
        /// </summary>
        public static HashSet<int> GetUniqueSchedulesInBlock(int blockId)
        {
            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                int[] blocks = GetBlocksWithin(databaseAccessor, new[] { blockId }).ToArray();
                return new HashSet<int>(databaseAccessor.GetTable<ScheduleBlockMap>().Where(map => blocks.Contains(map.BlockId)).Select(map => map.ScheduleId));
            }
        }

        /// <summary>
        /// The schedules an event made on the schedule applies to at first: the schedule itself.
        /// </summary>
        public static int[] GetDefaultAppliesToForSchedule(int scheduleId)
        {
            return new[] { scheduleId };
        }

        /// <summary>
        /// The event with its times and schedules; null when there is none.
        /// </summary>
        public static EnterpriseScheduleEvent GetEventById(int eventId)
        {
            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                Event row = databaseAccessor.GetTable<Event>().FirstOrDefault(item => item.Id == eventId);
                return row == null ? null : ToScheduleEvent(databaseAccessor, row);
            }
        }

        /// <summary>
        /// The events of the enterprise schedule, with their times and schedules.
        /// </summary>
        public static List<EnterpriseScheduleEvent> GetAllEventsInEnterpriseSchedule(int enterpriseScheduleId)
        {
            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                return databaseAccessor.GetTable<Event>().Where(item => item.EnterpriseScheduleId == enterpriseScheduleId).ToList()
                    .Select(row => ToScheduleEvent(databaseAccessor, row)).ToList();
            }
        }

        /// <summary>
        /// The overlaps on the schedules given, or on blocks that hold one of them.
        /// </summary>
        public static List<OverlappedEventResult> FilterOutUnrelatedEvents(int enterpriseScheduleId, List<int> scheduleIds, List<OverlappedEventResult> overlaps)
        {
            return overlaps.Where(overlap => overlap.IsBlock ? GetUniqueSchedulesInBlock(overlap.Id).Overlaps(scheduleIds) : scheduleIds.Contains(overlap.Id)).ToList();
        }

        public static IEnumerable<int> GetSchedulesWithEvent(int eventId)
        {
            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                return databaseAccessor.GetTable<ScheduleEvent>().Where(item => item.EventId == eventId).Select(item => item.ScheduleId).ToList();
            }
        }

        public static int[] GetBlocksForEvent(int eventId)
        {
            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                return databaseAccessor.GetTable<EventBlockMap>().Where(map => map.EventId == eventId).Select(map => map.BlockId).ToArray();
            }
        }

        /// <summary>
        /// Makes the event one of exactly the blocks given.
        /// </summary>
        public static void UpdateEventBlockMap(int eventId, int[] blockIds)
        {
            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                var maps = databaseAccessor.GetTable<EventBlockMap>();
                maps.DeleteAllOnSubmit(maps.Where(map => map.EventId == eventId));
                maps.InsertAllOnSubmit((blockIds ?? new int[0]).Select(blockId => new EventBlockMap { EventId = eventId, BlockId = blockId }));
                databaseAccessor.SubmitChanges();
            }
        }

        /// <summary>
        /// Takes the event off the schedule.
        /// </summary>
        public static void DeleteScheduleEvent(int scheduleId, int eventId)
        {
            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                var scheduleEvents = databaseAccessor.GetTable<ScheduleEvent>();
                scheduleEvents.DeleteAllOnSubmit(scheduleEvents.Where(item => item.ScheduleId == scheduleId && item.EventId == eventId));
                databaseAccessor.SubmitChanges();
            }
        }

        /// <summary>
        /// Puts the schedule in the queue of schedules to write to their controllers (status 202).
        /// </summary>
        public static void SetScheduleToPending(int scheduleId)
        {
            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                EnterpriseScheduleQueue entry = databaseAccessor.GetTable<EnterpriseScheduleQueue>().FirstOrDefault(queued => queued.ScheduleId == scheduleId);
                if (entry == null)
                {
                    entry = new EnterpriseScheduleQueue { ScheduleId = scheduleId };
                    databaseAccessor.GetTable<EnterpriseScheduleQueue>().InsertOnSubmit(entry);
                }

                entry.Status = 202;
                entry.Error = null;
                entry.BACNetErrorClass = entry.BACNetErrorCode = null;
                databaseAccessor.SubmitChanges();
            }
        }

        /// <summary>
        /// Records the after-hours request the event makes on the schedule, by the user, on the
        /// site whose login page is given (a request made again is dated anew).
        /// </summary>
        public static void UpdateAHACRequest(int eventId, int scheduleId, int enterpriseScheduleId, int userId, string userName, string url)
        {
            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                AHACRequest request = databaseAccessor.GetTable<AHACRequest>().FirstOrDefault(item => item.EventId == eventId && item.ScheduleId == scheduleId);
                if (request == null)
                {
                    request = new AHACRequest { EventId = eventId, ScheduleId = scheduleId };
                    databaseAccessor.GetTable<AHACRequest>().InsertOnSubmit(request);
                }

                request.EnterpriseScheduleId = enterpriseScheduleId;
                request.UserId = userId;
                request.UserName = userName;
                request.Url = url;
                request.RequestTime = DateTime.UtcNow;
                databaseAccessor.SubmitChanges();
            }
        }

        /// <summary>
        /// The queue entries of the schedules of the site's enterprise schedules, by schedule
        /// label.
        /// </summary>
        public static List<EnterpriseScheduleQueueItem> GetEnterpriseScheduleQueueForSite(int siteId)
        {
            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                return (from entry in databaseAccessor.GetTable<EnterpriseScheduleQueue>()
                        join schedule in databaseAccessor.GetTable<Schedule>() on entry.ScheduleId equals schedule.Id
                        where databaseAccessor.GetTable<ScheduleTree>().Any(tree => tree.ScheduleId == entry.ScheduleId
                            && databaseAccessor.GetTable<EnterpriseSchedule>().Any(enterprise => enterprise.Id == tree.EnterpriseScheduleId && enterprise.SiteId == siteId))
                        orderby schedule.Label, entry.Id
                        select new { entry, schedule }).ToList()
                    .Select(row => new EnterpriseScheduleQueueItem
                    {
                        ScheduleId = row.schedule.Id,
                        Label = row.schedule.Label ?? row.schedule.ScheduleBacnetMne,
                        Status = row.entry.Status,
                        BacnetError = row.entry.BACNetErrorClass == null ? null : new QueueItemBACnetError { ErrorClass = row.entry.BACNetErrorClass.Value, ErrorCode = row.entry.BACNetErrorCode ?? 0 }
                    })
                    .ToList();
            }
        }

        /// <summary>
        /// The event of the row with its times (in order) and the schedules it is on.
        /// </summary>
        internal static EnterpriseScheduleEvent ToScheduleEvent(IDatabaseAccessor databaseAccessor, Event row)
        {
            return new EnterpriseScheduleEvent
            {
                Id = row.Id,
                Name = row.Name,
                Start = row.StartDate,
                End = row.EndDate,
                Priority = row.Priority,
                GroupId = row.GroupId,
                Rp = new EnterpriseScheduleEvent.RecurrencePattern
                {
                    Type = row.RecurrenceType,
                    Days = (row.Days ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToList()
                },
                Tvs = new EnterpriseScheduleEvent.TimeValues
                {
                    List = databaseAccessor.GetTable<EventTimeValue>().Where(time => time.EventId == row.Id).OrderBy(time => time.Time).ToList()
                        .Select(time => new EnterpriseScheduleEvent.TimeValue { Time = time.Time, Value = time.Value }).ToList()
                },
                Schedules = databaseAccessor.GetTable<ScheduleEvent>().Where(item => item.EventId == row.Id).Select(item => item.ScheduleId).ToList()
            };
        }
    }
}
