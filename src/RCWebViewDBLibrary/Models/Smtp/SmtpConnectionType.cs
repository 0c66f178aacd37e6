namespace RCWebViewDBLibrary.Models.Smtp
{
    /// <summary>
    /// How the connection to an SMTP server is secured.
    /// </summary>
    public enum SmtpConnectionType
    {
        /// <summary>
        /// Not secured.
        /// </summary>
        None = 0,

        /// <summary>
        /// Secured with TLS after the connection opens (STARTTLS).
        /// </summary>
        TLS = 1
    }
}
