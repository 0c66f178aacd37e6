namespace Torrinor.DataPersistence.Sites.Systems
{
    using RCWebViewDBLibrary.Database_Accessors;
    using Torrinor.BusinessDomains.EnterpriseSites;

    /// <summary>
    /// Creates the accessors of the sites and their systems over a database accessor.
    /// </summary>
    public class SitesSystemDataPersistenceFactory
    {
        /// <summary>
        /// An accessor of the configuration of the sites that reads through the given database
        /// accessor.
        /// </summary>
        /// <param name="databaseAccessor">
        /// The accessor of the main database; the caller owns it.
        /// </param>
        /// <returns>
        /// The site configuration accessor.
        /// </returns>
        public ISiteConfigurationAccessor GetSiteConfigurationAccessor(IDatabaseAccessor databaseAccessor)
        {
            return new GetSystemIdsOnSite(new SitesSystemContext(databaseAccessor));
        }
    }
}
