namespace RCWebViewDBLibrary.Models
{
    using System;
    using System.Data.Linq.Mapping;

    /// <summary>
    /// A system (a network of panels reached through the device service) of a site.
    /// </summary>
    [Table(Name = "Systems")]
    public partial class Systems
    {
        [Column(IsPrimaryKey = true, IsDbGenerated = true)]
        public int Id { get; set; }

        [Column]
        public int SiteId { get; set; }

        [Column(CanBeNull = false)]
        public string SystemName { get; set; }

        [Column]
        public bool ArchiveEnabled { get; set; }

        [Column]
        public string ArchiveServerName { get; set; }

        [Column]
        public string ArchiveName { get; set; }
    }
}
