namespace Torrinor.DataPersistence.Sites.Systems
{
    using System.Collections.Generic;
    using Torrinor.BusinessDomains.EnterpriseSites;

    /// <summary>
    /// Reads the configuration of the sites, such as the ids of the systems on a site and the
    /// paths of the sites, through the sites context.
    /// </summary>
    public class GetSystemIdsOnSite : ISiteConfigurationAccessor, ISitePathProvider
    {
        private readonly SitesSystemContext sitesSystemContext;

        /// <summary>
        /// Initializes a new instance of the <see cref="GetSystemIdsOnSite"/> class.
        /// </summary>
        /// <param name="sitesSystemContext">
        /// Reads the systems of the sites.
        /// </param>
        public GetSystemIdsOnSite(SitesSystemContext sitesSystemContext)
        {
            this.sitesSystemContext = sitesSystemContext;
        }

        public IReadOnlyList<int> GetAllSystemIdsOnSite(int siteId)
        {
            return this.sitesSystemContext.GetSystemIds(siteId);
        }
    }
}
