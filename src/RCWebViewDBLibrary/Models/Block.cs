namespace RCWebViewDBLibrary.Models
{
    using System.Data.Linq.Mapping;

    /// <summary>
    /// A block of an enterprise schedule: schedules (and other blocks) that take events together.
    /// </summary>
    [Table(Name = "Block")]
    public partial class Block
    {
        [Column(IsPrimaryKey = true, IsDbGenerated = true)]
        public int Id { get; set; }

        [Column]
        public int EnterpriseScheduleId { get; set; }

        [Column(CanBeNull = false)]
        public string BlockName { get; set; }
    }
}
