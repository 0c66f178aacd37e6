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
    }
}
