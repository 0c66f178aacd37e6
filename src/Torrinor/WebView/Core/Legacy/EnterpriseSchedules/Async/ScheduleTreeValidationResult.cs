namespace Torrinor.WebView.Core.Legacy.EnterpriseSchedules.Async
{
    /// <summary>
    /// The result of a task on one schedule of an enterprise schedule (validating, resetting or
    /// cleaning it up).
    /// </summary>
    public class ScheduleTreeValidationResult
    {
        public string ScheduleMne { get; set; }

        public int SystemId { get; set; }

        public string SystemName { get; set; }

        /// <summary>
        /// Whether the task failed or found the schedule unfit.
        /// </summary>
        public bool ErrorIndicator { get; set; }

        public int Status { get; set; }

        public string Error { get; set; }
    }
}
