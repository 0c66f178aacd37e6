namespace RCWebViewDBLibrary.Components.SecurityCertificates
{
    using System.Linq;
    using RCWebViewDBLibrary.Database_Accessors;
    using RCWebViewDBLibrary.Models;

    /// <summary>
    /// Finds the certificate a site signs with.
    /// </summary>
    public class SiteCertificateRetriever
    {
        private readonly IDatabaseAccessor databaseAccessor;
        private readonly int siteId;

        public SiteCertificateRetriever(IDatabaseAccessor databaseAccessor, int siteId)
        {
            this.databaseAccessor = databaseAccessor;
            this.siteId = siteId;
        }

        /// <summary>
        /// The site's certificate row (its thumbprint); null when the site has none.
        /// </summary>
        public SiteCertificate GetCertificateConfig()
        {
            return this.databaseAccessor.GetTable<SiteCertificate>().FirstOrDefault(certificate => certificate.SiteId == this.siteId);
        }
    }
}
