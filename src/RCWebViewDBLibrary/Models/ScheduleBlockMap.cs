namespace RCWebViewDBLibrary.Models
{
    using System.Data.Linq.Mapping;

    /// <summary>
    /// A schedule in a block of an enterprise schedule.
    /// </summary>
    [Table(Name = "ScheduleBlockMap")]
    public partial class ScheduleBlockMap
    {
        [Column(IsPrimaryKey = true, IsDbGenerated = true)]
        public int Id { get; set; }

        [Column]
        public int BlockId { get; set; }

        [Column]
        public int ScheduleId { get; set; }
    }
}
