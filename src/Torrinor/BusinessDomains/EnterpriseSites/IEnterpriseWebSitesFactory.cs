namespace Torrinor.BusinessDomains.EnterpriseSites
{
    /// <summary>
    /// Gives the sites of the application as they are stored now.
    /// </summary>
    public interface IEnterpriseWebSitesFactory
    {
        /// <summary>
        /// The sites, read when called.
        /// </summary>
        /// <returns>
        /// The sites.
        /// </returns>
        IEnterpriseWebSites GetEnterpriseWebSites();
    }
}
