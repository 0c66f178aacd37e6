namespace RCWebViewDBLibrary.Models
{
    using System.Data.Linq.Mapping;

    /// <summary>
    /// A navigation group (graphic group) of a site.
    /// </summary>
    [Table(Name = "NavigationGroup")]
    public partial class NavigationGroup
    {
        [Column(IsPrimaryKey = true, IsDbGenerated = true)]
        public int Id { get; set; }

        /// <summary>
        /// The site the group belongs to.
        /// </summary>
        [Column]
        public int SiteId { get; set; }
    }
}
