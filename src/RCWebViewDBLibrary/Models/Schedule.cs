namespace RCWebViewDBLibrary.Models
{
    using System.Data.Linq.Mapping;

    /// <summary>
    /// A BACnet schedule object of a system, as the enterprise schedules know it.
    /// </summary>
    [Table(Name = "Schedule")]
    public partial class Schedule
    {
        [Column(IsPrimaryKey = true, IsDbGenerated = true)]
        public int Id { get; set; }

        [Column]
        public int? SystemId { get; set; }

        /// <summary>
        /// The mnemonic of the schedule object in its system.
        /// </summary>
        [Column]
        public string ScheduleBacnetMne { get; set; }

        /// <summary>
        /// The name the schedule is shown with.
        /// </summary>
        [Column]
        public string Label { get; set; }
    }
}
