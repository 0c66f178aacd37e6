namespace Torrinor.WebApp.BootStrapper.EnterpriseSites
{
    using System.Linq;
    using RCWebViewDBLibrary.Database_Accessors;
    using RCWebViewDBLibrary.Models;
    using Torrinor.BusinessDomains.EnterpriseSites;

    /// <summary>
    /// Reads the sites and their systems from the main database.
    /// </summary>
    public class EnterpriseWebSitesFactory : IEnterpriseWebSitesFactory
    {
        private readonly IDatabaseAccessorProvider databaseAccessorProvider;

        /// <summary>
        /// Initializes a new instance of the <see cref="EnterpriseWebSitesFactory"/> class.
        /// </summary>
        /// <param name="databaseAccessorProvider">
        /// Gives an accessor of the main database for each read.
        /// </param>
        public EnterpriseWebSitesFactory(IDatabaseAccessorProvider databaseAccessorProvider)
        {
            this.databaseAccessorProvider = databaseAccessorProvider;
        }

        /// <summary>
        /// The sites (rows of the Site table, so not the Admin site) with their systems, as stored
        /// now.
        /// </summary>
        /// <returns>
        /// The sites.
        /// </returns>
        public IEnterpriseWebSites GetEnterpriseWebSites()
        {
            using (IDatabaseAccessor databaseAccessor = this.databaseAccessorProvider.Get())
            {
                var sites = databaseAccessor.GetTable<Site>()
                    .OrderBy(site => site.Id)
                    .Select(site => new { site.Id, site.Path })
                    .ToList();
                ILookup<int, int> systemIdsBySite = databaseAccessor.GetTable<Systems>()
                    .Select(system => new { system.SiteId, system.Id })
                    .ToList()
                    .OrderBy(system => system.Id)
                    .ToLookup(system => system.SiteId, system => system.Id);

                return new EnterpriseWebSites(
                    sites.Select(site => new SiteConfiguration(site.Id, site.Path, systemIdsBySite[site.Id])));
            }
        }
    }
}
