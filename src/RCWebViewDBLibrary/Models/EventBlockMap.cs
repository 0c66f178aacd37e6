namespace RCWebViewDBLibrary.Models
{
    using System.Data.Linq.Mapping;

    /// <summary>
    /// A block an event was made for (the event is on the block's schedules).
    /// </summary>
    [Table(Name = "EventBlockMap")]
    public partial class EventBlockMap
    {
        [Column(IsPrimaryKey = true, IsDbGenerated = true)]
        public int Id { get; set; }

        [Column]
        public int EventId { get; set; }

        [Column]
        public int BlockId { get; set; }
    }
}
