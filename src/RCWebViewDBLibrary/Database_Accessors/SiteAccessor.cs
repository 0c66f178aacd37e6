namespace RCWebViewDBLibrary.Database_Accessors
{
    using System;
    using System.Linq;
    using RCWebViewDBLibrary.Models;

    /// <summary>
    /// Reads sites from the main database.
    /// </summary>
    public class SiteAccessor : ISiteIdFinder, ISiteAlarmPathAccessor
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

        public (bool found, int siteId, bool isAdminSite) GetIdForPath(string sitePath)
        {
            if (string.Equals(sitePath, SiteAccessor.AdminSitePath, StringComparison.OrdinalIgnoreCase))
            {
                return (true, 0, true);
            }

            int? siteId = this.databaseAccessor.GetTable<Site>().Where(site => site.Path == sitePath).Select(site => (int?)site.Id).FirstOrDefault();
            return (siteId.HasValue, siteId ?? 0, false);
        }

        public string GetAlarmApiBasePath(string sitePath)
        {
            return this.databaseAccessor.GetTable<Site>().Where(site => site.Path == sitePath).Select(site => site.AlarmApiBasePath).FirstOrDefault();
        }
    }
}
