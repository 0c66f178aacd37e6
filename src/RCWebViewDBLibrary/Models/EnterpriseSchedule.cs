namespace RCWebViewDBLibrary.Models
{
    using System.Data.Linq.Mapping;

    /// <summary>
    /// An enterprise schedule of a site: schedules of its systems kept together.
    /// </summary>
    [Table(Name = "EnterpriseSchedule")]
    public partial class EnterpriseSchedule
    {
        [Column(IsPrimaryKey = true, IsDbGenerated = true)]
        public int Id { get; set; }

        [Column]
        public int? SiteId { get; set; }

        [Column(CanBeNull = false)]
        public string Name { get; set; }

        /// <summary>
        /// The BACnet data type of the values its schedules take (9: enumerated).
        /// </summary>
        [Column]
        public int? DataType { get; set; }

        /// <summary>
        /// Whether events dormant for CleanupDaysDormant days are cleaned up at CleanupTime.
        /// </summary>
        [Column]
        public bool CleanupEnabled { get; set; }

        [Column]
        public int CleanupDaysDormant { get; set; }

        [Column]
        public string CleanupTime { get; set; }

        [Column]
        public string Currency { get; set; }

        [Column]
        public int MinuteIncrement { get; set; }

        /// <summary>
        /// Whether changes of its schedules need a second user's approval.
        /// </summary>
        [Column]
        public bool ApprovalRequired { get; set; }

        /// <summary>
        /// The colours of its values: a JSON object, colour by value.
        /// </summary>
        [Column]
        public string Colours { get; set; }

        /// <summary>
        /// The colours offered for its values: a JSON array.
        /// </summary>
        [Column]
        public string DefaultColours { get; set; }

        /// <summary>
        /// How the events' costs are worked out (0 none, 1 from the schedules' hourly rates).
        /// </summary>
        [Column]
        public int? AutoCalculateType { get; set; }

        /// <summary>
        /// The texts of the states of a multi-state enterprise schedule (data type 2), as a JSON
        /// array.
        /// </summary>
        [Column]
        public string StateValues { get; set; }
    }
}
