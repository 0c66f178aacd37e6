namespace RCWebViewDBLibrary.Models
{
    using System.Data.Linq.Mapping;

    /// <summary>
    /// A navigation group (graphic group) of a site: a background image from ~/Uploads/NavGroup
    /// with the default font of its text nodes.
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

        [Column]
        public string Name { get; set; }

        /// <summary>
        /// A new GUID each time the group's background changes, so its URL changes too.
        /// </summary>
        [Column]
        public string Guid { get; set; }

        /// <summary>
        /// The encoded name of the background image in ~/Uploads/NavGroup.
        /// </summary>
        [Column]
        public string GraphicFile { get; set; }

        [Column]
        public string FontColour { get; set; }

        [Column]
        public string FontFamily { get; set; }

        [Column]
        public int? FontSize { get; set; }

        [Column]
        public string FontStyle { get; set; }

        [Column]
        public string FontWeight { get; set; }
    }
}
