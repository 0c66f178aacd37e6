namespace Torrinor.WebView.Core.Legacy.EnterpriseSchedules.Utilities
{
    /// <summary>
    /// A schedule of an enterprise schedule to handle in the background, and the task status row
    /// it is polled by.
    /// </summary>
    public class CreateESSave
    {
        public CreateESSave(int scheduleId)
        {
            this.ScheduleId = scheduleId;
        }

        public int ScheduleId { get; set; }

        public int TaskId { get; set; }
    }
}
