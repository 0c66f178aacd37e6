namespace RCWebViewDBLibrary.Models
{
    using System.Data.Linq.Mapping;

    /// <summary>
    /// A schedule of an enterprise schedule a user may change.
    /// </summary>
    [Table(Name = "UserSchedulePermission")]
    public partial class UserSchedulePermission
    {
        [Column(IsPrimaryKey = true, IsDbGenerated = true)]
        public int Id { get; set; }

        [Column]
        public int UserId { get; set; }

        [Column]
        public int ScheduleId { get; set; }
    }
}
