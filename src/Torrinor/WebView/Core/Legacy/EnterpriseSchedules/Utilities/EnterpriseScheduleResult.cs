namespace Torrinor.WebView.Core.Legacy.EnterpriseSchedules.Utilities
{
    /// <summary>
    /// What became of one schedule of an enterprise schedule written or read in the background.
    /// </summary>
    public class EnterpriseScheduleResult
    {
        public int BlockID { get; set; }

        public string Label { get; set; }

        public string ScheduleMne { get; set; }

        public int SystemId { get; set; }

        public bool HasError { get; set; }

        public string Error { get; set; }

        /// <summary>
        /// 510 while in progress.
        /// </summary>
        public int Status { get; set; } = 510;
    }
}
