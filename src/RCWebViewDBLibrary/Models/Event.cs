namespace RCWebViewDBLibrary.Models
{
    using System.Data.Linq.Mapping;

    /// <summary>
    /// An event of the enterprise schedules (its times and values are EventTimeValue rows; the
    /// schedules it is on, ScheduleEvent rows).
    /// </summary>
    [Table(Name = "Event")]
    public partial class Event
    {
        [Column(IsPrimaryKey = true, IsDbGenerated = true)]
        public int Id { get; set; }

        /// <summary>
        /// The schedule the event was made on; null when it is no longer on that schedule.
        /// </summary>
        [Column]
        public int? OriginatingScheduleId { get; set; }

        [Column]
        public int EnterpriseScheduleId { get; set; }

        [Column]
        public string Name { get; set; }

        /// <summary>
        /// The first day of the event ("yyyy-MM-dd").
        /// </summary>
        [Column]
        public string StartDate { get; set; }

        /// <summary>
        /// The last day of the event ("yyyy-MM-dd").
        /// </summary>
        [Column]
        public string EndDate { get; set; }

        /// <summary>
        /// How the event recurs: 0 every day from its first to its last day (exceptions of the
        /// schedules), 1 weekly on its days.
        /// </summary>
        [Column]
        public int RecurrenceType { get; set; }

        /// <summary>
        /// The days of the week of a weekly event, Monday 1 to Sunday 7, as "1,3,5".
        /// </summary>
        [Column]
        public string Days { get; set; }

        /// <summary>
        /// The BACnet priority of the event's exceptions (1 highest to 16).
        /// </summary>
        [Column]
        public int Priority { get; set; }

        /// <summary>
        /// The group of events the event was made with; null for an event of its own.
        /// </summary>
        [Column]
        public int? GroupId { get; set; }
    }
}
