namespace RCWebViewDBLibrary.Models
{
    using System.Data.Linq.Mapping;

    /// <summary>
    /// A schedule placed in the tree of an enterprise schedule.
    /// </summary>
    [Table(Name = "ScheduleTree")]
    public partial class ScheduleTree
    {
        [Column(IsPrimaryKey = true, IsDbGenerated = true)]
        public int Id { get; set; }

        [Column]
        public int ScheduleId { get; set; }

        [Column]
        public int EnterpriseScheduleId { get; set; }

        /// <summary>
        /// The row of the schedule this one is placed under in the tree; null at the root.
        /// </summary>
        [Column]
        public int? ParentId { get; set; }

        /// <summary>
        /// The cost of an hour of the schedule in the enterprise schedule.
        /// </summary>
        [Column]
        public double Rate { get; set; }
    }
}
