namespace RCWebViewDBLibrary.Models
{
    using System;
    using System.Data.Linq.Mapping;
    using System.Web;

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

        /// <summary>
        /// The start of the site's URLs up to its path, such as "https://host/app/", URL-encoded;
        /// null or empty when the site is reached at the requested host.
        /// </summary>
        [Column]
        public string BaseUrl { get; set; }

        /// <summary>
        /// The site's own help, shown instead of the built-in help: an http address, or the name
        /// of a help file uploaded for the site; null or empty for the built-in help.
        /// </summary>
        [Column]
        public string CustomHelpFile { get; set; }

        /// <summary>
        /// Whether the site is the one a login without a site path lands on.
        /// </summary>
        [Column]
        public bool IsDefaultSite { get; set; }

        /// <summary>
        /// Whether the login page shows the site's name.
        /// </summary>
        [Column]
        public bool ShowSiteName { get; set; }

        /// <summary>
        /// The uploaded file shown as the login page's banner, or null.
        /// </summary>
        [Column]
        public int? BannerImageId { get; set; }

        /// <summary>
        /// The uploaded file shown as the login page's logo, or null.
        /// </summary>
        [Column]
        public int? LogoImageId { get; set; }

        /// <summary>
        /// Whether the site takes audit log entries posted by the legacy controls (AuditPost);
        /// null or false when it does not.
        /// </summary>
        [Column]
        public bool? AuditPostEnabled { get; set; }

        /// <summary>
        /// The start of the address of the site's alarm API, ending with "/"; null or empty when
        /// it is reached at the requested host and application.
        /// </summary>
        [Column]
        public string AlarmApiBasePath { get; set; }

        /// <summary>
        /// Whether the site's pages show a watermark.
        /// </summary>
        [Column]
        public bool WatermarkEnabled { get; set; }

        /// <summary>
        /// The FileStorage row of the site's watermark image; null for the built-in watermark.
        /// </summary>
        [Column]
        public int? WatermarkFileId { get; set; }

        /// <summary>
        /// The SMTP server the site's mails are sent through; null when none is set.
        /// </summary>
        [Column]
        public string SmtpServerAddress { get; set; }

        [Column]
        public int? SmtpServerPort { get; set; }

        /// <summary>
        /// How the connection to the SMTP server is secured (<c>Smtp.SmtpConnectionType</c>).
        /// </summary>
        [Column]
        public int? SmtpConnectionType { get; set; }

        [Column]
        public string SmtpSenderEmailAddress { get; set; }

        [Column]
        public string SmtpSenderUserName { get; set; }

        /// <summary>
        /// The password of the SMTP login, encrypted (see <c>ArchiveCredentials</c>); null when
        /// none is set.
        /// </summary>
        [Column]
        public string SmtpPassword { get; set; }

        /// <summary>
        /// Whether the texts of the site's panels (names, descriptions, program code) are in the
        /// panels' legacy single-byte encoding rather than UTF-8.
        /// </summary>
        [Column]
        public bool UseLegacyEncoding { get; set; }

        /// <summary>
        /// The base URL as written in links.
        /// </summary>
        public string BaseUrlDecoded
        {
            get
            {
                return HttpUtility.UrlDecode(this.BaseUrl);
            }
        }
    }
}
