namespace RCWebViewDBLibrary.Models
{
    using System.Data.Linq.Mapping;

    /// <summary>
    /// An enterprise schedule of a site: schedules of its systems kept together.
    /// </summary>
    [Table(Name = "EnterpriseSchedule")]
    public partial class EnterpriseSchedule
    {
        [Column(IsPrimaryKey = true, IsDbGenerated = true)]
        public int Id { get; set; }

        [Column]
        public int SiteId { get; set; }
    }
}
