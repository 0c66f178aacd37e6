namespace Torrinor.WebView.Core.Legacy.EnterpriseSchedules.Utilities
{
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// An event that overlaps the one being validated, on a schedule (or a block) of both.
    /// </summary>
    public class OverlappedEventResult
    {
        /// <summary>
        /// Gets or sets the schedule, or with IsBlock the block, the overlapping event is on.
        /// </summary>
        public int Id { get; set; }

        public bool IsBlock { get; set; }

        /// <summary>
        /// Gets or sets the overlapping event.
        /// </summary>
        public JObject Data { get; set; }
    }
}
