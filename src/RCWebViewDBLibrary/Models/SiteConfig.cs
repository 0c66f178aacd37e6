namespace RCWebViewDBLibrary.Models
{
    using RCWebViewDBLibrary.Models.Smtp;

    /// <summary>
    /// The properties of a site as the client sends them (JSON); those left out (null) stay as
    /// they are.
    /// </summary>
    public class SiteConfig
    {
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the site's path in the URL.
        /// </summary>
        public string UrlName { get; set; }

        public string BaseUrl { get; set; }

        public string DefaultTheme { get; set; }

        public string IdentityProvider { get; set; }

        public string CustomHelpFile { get; set; }

        /// <summary>
        /// Gets or sets the SMTP settings; the password, when given, encrypted with the session's
        /// login key.
        /// </summary>
        public SmtpMailer Smtp { get; set; }
    }
}
