namespace Torrinor.BusinessDomains.EnterpriseSites
{
    using System.Collections.Generic;

    /// <summary>
    /// The sites of the application.
    /// </summary>
    public interface IEnterpriseWebSites
    {
        /// <summary>
        /// All sites.
        /// </summary>
        /// <returns>
        /// The sites.
        /// </returns>
        IEnumerable<SiteConfiguration> GetAllSites();

        /// <summary>
        /// The site with the path (compared without regard to case), or null.
        /// </summary>
        /// <param name="sitePath">
        /// The first segment of the URL.
        /// </param>
        /// <returns>
        /// The site or null.
        /// </returns>
        SiteConfiguration GetSiteFromPath(string sitePath);
    }
}
