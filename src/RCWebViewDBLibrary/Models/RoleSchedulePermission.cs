namespace RCWebViewDBLibrary.Models
{
    using System.Data.Linq.Mapping;

    /// <summary>
    /// A schedule of an enterprise schedule the users of a role may change.
    /// </summary>
    [Table(Name = "RoleSchedulePermission")]
    public partial class RoleSchedulePermission
    {
        [Column(IsPrimaryKey = true, IsDbGenerated = true)]
        public int Id { get; set; }

        [Column]
        public int RoleId { get; set; }

        [Column]
        public int ScheduleId { get; set; }
    }
}
