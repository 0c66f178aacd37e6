// Stand-in for the client of the web application's service (WCF contract IESUtilities, endpoint
// "NetNamedPipeBinding_IESUtilities"), whose proxy class is not part of the program. The service
// does its work in the web application's own process here: this class does it itself, with only
// the members the program calls. An enterprise schedule's cleanup runs in the background, one task
// per schedule in the async-status rows of its process id, as the status polls read them.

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

    /// <summary>
    /// The client of the web application's service.
    /// </summary>
    public class ESUtilitiesClient
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ESUtilitiesClient"/> class.
        /// </summary>
        /// <param name="endpointConfigurationName">
        /// The name of the endpoint in the configuration.
        /// </param>
        public ESUtilitiesClient(string endpointConfigurationName)
        {
            this.EndpointConfigurationName = endpointConfigurationName;
        }

        /// <summary>
        /// Gets the name of the endpoint in the configuration.
        /// </summary>
        public string EndpointConfigurationName { get; }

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
