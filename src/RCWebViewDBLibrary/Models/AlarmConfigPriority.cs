namespace RCWebViewDBLibrary.Models
{
    using System.Data.Linq.Mapping;

    /// <summary>
    /// An alarm priority of a site's alarm configuration and its name.
    /// </summary>
    [Table(Name = "AlarmConfigPriority")]
    public partial class AlarmConfigPriority
    {
        [Column(IsPrimaryKey = true, IsDbGenerated = true)]
        public int Id { get; set; }

        [Column]
        public int AlarmConfigId { get; set; }

        [Column]
        public int? PriorityNumber { get; set; }

        [Column]
        public string Name { get; set; }
    }
}
