namespace Torrinor.BusinessDomains.EnterpriseSites
{
    using System.Collections.Generic;

    /// <summary>
    /// Reads how the sites are configured, such as the systems that belong to a site.
    /// </summary>
    public interface ISiteConfigurationAccessor
    {
        /// <summary>
        /// The ids of the systems of the site.
        /// </summary>
        IReadOnlyList<int> GetAllSystemIdsOnSite(int siteId);
    }
}
