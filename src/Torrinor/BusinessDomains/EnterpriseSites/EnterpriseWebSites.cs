namespace Torrinor.BusinessDomains.EnterpriseSites
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// The sites of the application, held in memory.
    /// </summary>
    public class EnterpriseWebSites : IEnterpriseWebSites
    {
        private readonly List<SiteConfiguration> sites;

        /// <summary>
        /// Initializes a new instance of the <see cref="EnterpriseWebSites"/> class.
        /// </summary>
        /// <param name="sites">
        /// The sites.
        /// </param>
        public EnterpriseWebSites(IEnumerable<SiteConfiguration> sites)
        {
            this.sites = sites.ToList();
        }

        /// <summary>
        /// All sites.
        /// </summary>
        /// <returns>
        /// The sites.
        /// </returns>
        public IEnumerable<SiteConfiguration> GetAllSites()
        {
            return this.sites.AsReadOnly();
        }

        /// <summary>
        /// The site with the path (compared without regard to case, as the database collates),
        /// or null.
        /// </summary>
        /// <param name="sitePath">
        /// The first segment of the URL.
        /// </param>
        /// <returns>
        /// The site or null.
        /// </returns>
        public SiteConfiguration GetSiteFromPath(string sitePath)
        {
            return this.sites.FirstOrDefault(site => string.Equals(site.Path, sitePath, StringComparison.OrdinalIgnoreCase));
        }
    }
}
