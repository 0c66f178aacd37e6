// Stand-in for the client of the web application's service (WCF contract IESUtilities, endpoint
// "NetNamedPipeBinding_IESUtilities"), whose proxy class is not part of the program. The service
// does its work in the web application's own process here: this class does it itself, with only
// the members the program calls. An enterprise schedule's cleanup runs in the background, one task
// per schedule in the async-status rows of its process id, as the status polls read them. Saving
// an enterprise schedule's events to its controllers writes each schedule's events to its schedule
// object of the simulated systems (one-day and dated events as "exceptionSchedule" entries, weekly
// events into the seven days, Monday first, of "weeklySchedule") and records the outcome in the
// schedule's queue entry: 200, or 508 with the BACnet error object/unknown-object (1, 31).

namespace Torrinor.WebView.Core.Legacy.RCWebAppService
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Newtonsoft.Json;
    using RCWebViewDBLibrary.Database_Accessors;
    using RCWebViewDBLibrary.Models;
    using RCWebviewServiceLib;
    using Torrinor.WebView.Core.Legacy.Async;
    using Torrinor.WebView.Core.Legacy.EnterpriseSchedules;
    using Torrinor.WebView.Core.Legacy.EnterpriseSchedules.Async;
    using Torrinor.WebView.Core.Legacy.EnterpriseSchedules.Utilities;

    /// <summary>
    /// The client of the web application's service.
    /// </summary>
    public class ESUtilitiesClient : IDisposable
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ESUtilitiesClient"/> class.
        /// </summary>
        /// <param name="endpointConfigurationName">
        /// The name of the endpoint in the configuration.
        /// </param>
        public ESUtilitiesClient(string endpointConfigurationName)
        {
        }

        /// <summary>
        /// Whether the service answers: it runs in this process, so it does.
        /// </summary>
        public bool PingService()
        {
            return true;
        }
    
        /// <summary>
        /// Starts cleaning up the enterprise schedule's schedules on their panels: with days of
        /// dormancy (0 or more), each schedule loses the exceptions dated more than that many
        /// days ago; with -1 (a wipe), each schedule is emptied and loses its events, and each
        /// calendar is deleted.
        /// </summary>
        /// <returns>
        /// The process id its progress is polled by.
        /// </returns>
        public string CleanupEntSchedule(int enterpriseScheduleId, int daysOfDormancy, int userId, string ipAddress, string changeReason)
        {
            string processId = Guid.NewGuid().ToString();
            int dataType = LegacyDataAccessor.GetEnterpriseSchedule(enterpriseScheduleId)?.DataType ?? 9;
            List<Schedule> schedules = EnterpriseSchedulerDBAccessor.GetTreeSchedules(enterpriseScheduleId)
                .Where(schedule => daysOfDormancy < 0 || !EnterpriseSchedulerDBAccessor.IsCalendar(schedule.ScheduleBacnetMne)).ToList();
            List<CreateSystemSave> tasks = schedules.Select(schedule => new CreateSystemSave(JsonConvert.SerializeObject(new { schedule.SystemId, schedule.ScheduleBacnetMne }))).ToList();
            LegacyDataAccessor.CreateAsynStatus(ref tasks, processId, changeReason);

            Task.Run(() =>
            {
                for (int index = 0; index < schedules.Count; index++)
                {
                    GeneralDBAccessor.ExceptionIfAsyncStatusAborted(processId);
                    LegacyDataAccessor.UpdateValidateSchedule(tasks[index].TaskId, ESUtilitiesClient.Cleanup(schedules[index], dataType, daysOfDormancy));
                }
            });

            return processId;
        }

        /// <summary>
        /// The progress of a cleanup: its schedules, those done, and the errors met.
        /// </summary>
        /// <param name="processId">The process id of the cleanup.</param>
        /// <param name="abort">Not 0 to stop the cleanup before its next schedule.</param>
        public CleanupStatusResult CleanupStatus(string processId, int abort)
        {
            if (abort != 0)
            {
                LegacyDataAccessor.AbortAsyncStatus(processId);
            }

            List<ScheduleTreeValidationResult> results = LegacyDataAccessor.GetSchedValidationTasks(processId) ?? new List<ScheduleTreeValidationResult>();
            return new CleanupStatusResult
            {
                totalSchedules = results.Count,
                completeSchedules = results.Count(result => result.Status != 510),
                errors = results.Where(result => result.ErrorIndicator)
                    .Select(result => new CleanupError { scheduleMne = result.ScheduleMne, systemId = result.SystemId, error = result.Error }).ToArray()
            };
        }

        /// <summary>
        /// Writes the events of the enterprise schedule's schedules given to their schedule objects.
        /// </summary>
        public void SaveEventsToController(int[] scheduleIds, int enterpriseScheduleId)
        {
            List<EnterpriseScheduleEvent> events = EnterpriseSchedulerDBAccessor.GetAllEventsInEnterpriseSchedule(enterpriseScheduleId);
            foreach (int scheduleId in scheduleIds.Distinct())
            {
                Schedule schedule = EnterpriseSchedulerDBAccessor.GetScheduleById(scheduleId);
                List<EnterpriseScheduleEvent> onSchedule = events.Where(item => item.Schedules.Contains(scheduleId)).ToList();
                bool written = schedule != null && SimulatedSystems.Write(state =>
                {
                    SimulatedSystem system = state.FindSystem(schedule.SystemId ?? 0);
                    SimulatedObject item = system != null && system.Available ? system.FindObject(schedule.ScheduleBacnetMne) : null;
                    item?.Set("exceptionSchedule", onSchedule.Where(scheduleEvent => scheduleEvent.Rp.Type != 1).OrderBy(scheduleEvent => scheduleEvent.Priority)
                        .Select(scheduleEvent => new { eventId = scheduleEvent.Id, name = scheduleEvent.Name, date = scheduleEvent.Start, endDate = scheduleEvent.End, priority = scheduleEvent.Priority, timeValues = scheduleEvent.Tvs.List }));
                    item?.Set("weeklySchedule", Enumerable.Range(1, 7).Select(day => onSchedule.Where(scheduleEvent => scheduleEvent.Rp.Type == 1 && scheduleEvent.Rp.Days.Contains(day))
                        .SelectMany(scheduleEvent => scheduleEvent.Tvs.List).OrderBy(time => time.Time)));
                    return item != null;
                });

                EnterpriseSchedulerDBAccessor.SetScheduleToPending(scheduleId);
                EnterpriseSchedulerDBAccessor.SetQueueEntryStatus(scheduleId, written ? 200 : 508, written ? null : "Schedule " + schedule?.ScheduleBacnetMne + " cannot be reached.");
                if (!written)
                {
                    ESUtilitiesClient.SetQueueEntryBACnetError(scheduleId, 1, 31);
                }
            }
        }

        /// <summary>
        /// The client holds no connection: the service runs in this process.
        /// </summary>
        public void Dispose()
        {
        }

        private static void SetQueueEntryBACnetError(int scheduleId, int errorClass, int errorCode)
        {
            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                foreach (EnterpriseScheduleQueue entry in databaseAccessor.GetTable<EnterpriseScheduleQueue>().Where(queued => queued.ScheduleId == scheduleId))
                {
                    entry.BACNetErrorClass = errorClass;
                    entry.BACNetErrorCode = errorCode;
                }

                databaseAccessor.SubmitChanges();
            }
        }

        private static ScheduleTreeValidationResult Cleanup(Schedule schedule, int dataType, int daysOfDormancy)
        {
            int systemId = schedule.SystemId ?? 0;
            var webview = new Webview();
            string error;
            bool done = daysOfDormancy >= 0
                ? webview.RemoveScheduleExceptionsBefore(systemId, schedule.ScheduleBacnetMne, DateTime.Today.AddDays(-daysOfDormancy), out int removed, out error)
                : EnterpriseSchedulerDBAccessor.IsCalendar(schedule.ScheduleBacnetMne)
                    ? webview.DeleteObject(systemId, schedule.ScheduleBacnetMne, out error)
                    : webview.ResetSchedule(systemId, schedule.ScheduleBacnetMne, dataType, out error);
            if (done && daysOfDormancy < 0)
            {
                EnterpriseSchedulerDBAccessor.DeleteScheduleEventsForSched(schedule.Id);
            }

            return new ScheduleTreeValidationResult
            {
                ScheduleMne = schedule.ScheduleBacnetMne,
                SystemId = systemId,
                SystemName = GeneralDBAccessor.GetSystemName(systemId),
                ErrorIndicator = !done,
                Status = done ? 200 : 504,
                Error = done ? null : error
            };
        }
    }
}
