namespace RCWebViewDBLibrary.Models
{
    using System.Data.Linq.Mapping;

    /// <summary>
    /// An alarm type of a site's alarm configuration, with its name and default priority.
    /// </summary>
    [Table(Name = "AlarmConfigType")]
    public partial class AlarmConfigType
    {
        [Column(IsPrimaryKey = true, IsDbGenerated = true)]
        public int Id { get; set; }

        [Column]
        public int AlarmConfigId { get; set; }

        [Column]
        public int? TypeNumber { get; set; }

        [Column]
        public string Name { get; set; }

        /// <summary>
        /// The priority of the type's alarms that have priority 0.
        /// </summary>
        [Column]
        public int? DefaultPriority { get; set; }
    }
}
