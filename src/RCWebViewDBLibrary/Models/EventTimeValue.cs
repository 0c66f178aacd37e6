namespace RCWebViewDBLibrary.Models
{
    using System.Data.Linq.Mapping;

    /// <summary>
    /// A time of an event and the value the schedule takes from then.
    /// </summary>
    [Table(Name = "EventTimeValue")]
    public partial class EventTimeValue
    {
        [Column(IsPrimaryKey = true, IsDbGenerated = true)]
        public int Id { get; set; }

        [Column]
        public int EventId { get; set; }

        [Column]
        public string Time { get; set; }

        [Column]
        public string Value { get; set; }
    }
}
