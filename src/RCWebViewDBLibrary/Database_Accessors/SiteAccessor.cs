namespace RCWebViewDBLibrary.Database_Accessors
{
    using System.Linq;
    using RCWebViewDBLibrary.Models;

    /// <summary>
    /// Reads sites from the main database.
    /// </summary>
    public class SiteAccessor : ISiteIdFinder
    {
        /// <summary>
        /// The path of the Admin site, which has no row in the Site table.
        /// </summary>
        private const string AdminSitePath = "Admin";

        private readonly IDatabaseAccessor databaseAccessor;

        /// <summary>
        /// Initializes a new instance of the <see cref="SiteAccessor"/> class.
        /// </summary>
        /// <param name="databaseAccessor">
        /// The accessor of the main database; the caller owns it.
        /// </param>
        public SiteAccessor(IDatabaseAccessor databaseAccessor)
        {
            this.databaseAccessor = databaseAccessor;
        }

        /// <summary>
        /// The path of the site with the id, as site URLs and logins name it; "Admin" when no
        /// site row has the id (the Admin site, id 0, has none).
        /// </summary>
        /// <param name="siteId">
        /// The site id.
        /// </param>
        /// <returns>
        /// The site path.
        /// </returns>
        public string GetNameForId(int siteId)
        {
            return this.databaseAccessor.GetTable<Site>().Where(site => site.Id == siteId).Select(site => site.Path).FirstOrDefault() ?? SiteAccessor.AdminSitePath;
        }
    }
}
