namespace RCWebViewDBLibrary.Models
{
    using System.Data.Linq.Mapping;

    /// <summary>
    /// A template of a site's after-hours (AHAC) report: its columns, logo, location and
    /// description.
    /// </summary>
    [Table(Name = "AHACReportTemplate")]
    public partial class AHACReportTemplate
    {
        [Column(IsPrimaryKey = true, IsDbGenerated = true)]
        public int Id { get; set; }

        [Column(CanBeNull = false)]
        public string Name { get; set; }

        [Column]
        public int SiteId { get; set; }

        /// <summary>
        /// One bit per column the report shows.
        /// </summary>
        [Column]
        public int ColumnsMask { get; set; }

        /// <summary>
        /// The FileStorage row of the logo; null for none.
        /// </summary>
        [Column]
        public int? LogoFileId { get; set; }

        [Column]
        public bool UseLogo { get; set; }

        [Column]
        public bool UseLocation { get; set; }

        [Column]
        public string Location { get; set; }

        [Column]
        public string Description { get; set; }
    }
}
