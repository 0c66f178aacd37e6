/*
 * Maps a ScheduleEvent row for LINQ to SQL, pairing one event id with one schedule id.
 */
namespace RCWebViewDBLibrary.Models
{
    using System.Data.Linq.Mapping;

    /// <summary>
    /// An event on a schedule.
    /// </summary>
    [Table(Name = "ScheduleEvent")]
    public partial class ScheduleEvent
    {
        /// <summary>
        /// The database assigns Id when the row is inserted.
        /// </summary>
        [Column(IsPrimaryKey = true, IsDbGenerated = true)]
        public int Id { get; set; }

        [Column]
        public int ScheduleId { get; set; }

        [Column]
        public int EventId { get; set; }
    }
}
