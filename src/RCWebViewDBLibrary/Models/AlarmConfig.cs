namespace RCWebViewDBLibrary.Models
{
    using System.Data.Linq.Mapping;

    /// <summary>
    /// The alarm configuration of a site: its alarm types and priorities.
    /// </summary>
    [Table(Name = "AlarmConfig")]
    public partial class AlarmConfig
    {
        [Column(IsPrimaryKey = true, IsDbGenerated = true)]
        public int Id { get; set; }

        [Column]
        public int SiteId { get; set; }
    }
}
