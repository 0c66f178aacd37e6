namespace RCWebViewDBLibrary.Models
{
    using System;
    using System.Data.Linq.Mapping;

    /// <summary>
    /// A web site of the application: its path in the URL and its settings.
    /// </summary>
    [Table(Name = "Site")]
    public partial class Site
    {
        [Column(IsPrimaryKey = true, IsDbGenerated = true)]
        public int Id { get; set; }

        [Column(CanBeNull = false)]
        public string SiteName { get; set; }

        /// <summary>
        /// The first segment of the site's URLs.
        /// </summary>
        [Column(CanBeNull = false)]
        public string Path { get; set; }

        [Column]
        public string DefaultTheme { get; set; }

        [Column]
        public string IdentityProvider { get; set; }

        [Column]
        public string CertificateThumbprint { get; set; }
    }
}
