namespace Torrinor.WebView.Core.Legacy.EnterpriseSchedules
{
    /// <summary>
    /// A new enterprise schedule as the browser sends it.
    /// </summary>
    public class ClientSideEnterpriseScheduleData
    {
        public int SiteId { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// The BACnet data type of its values; 9 (enumerated) when not given.
        /// </summary>
        public int? DataType { get; set; }

        public bool CleanupEnabled { get; set; }

        public int CleanupDaysDormant { get; set; }

        public string CleanupTime { get; set; }

        public string Currency { get; set; }

        public int MinuteIncrement { get; set; } = 1;

        public bool ApprovalRequired { get; set; }

        /// <summary>
        /// The colours of its values: a JSON object, colour by value.
        /// </summary>
        public string Colours { get; set; }

        /// <summary>
        /// The colours offered for its values: a JSON array.
        /// </summary>
        public string DefaultColours { get; set; }
    }
}
