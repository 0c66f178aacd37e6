namespace Torrinor.DataPersistence.Sites.Systems
{
    using System.Collections.Generic;
    using System.Linq;
    using RCWebViewDBLibrary.Database_Accessors;
    using RCWebViewDBLibrary.Models;

    /// <summary>
    /// Reads the systems of the sites from the main database.
    /// </summary>
    public class SitesSystemContext
    {
        private readonly IDatabaseAccessor databaseAccessor;

        /// <summary>
        /// Initializes a new instance of the <see cref="SitesSystemContext"/> class.
        /// </summary>
        /// <param name="databaseAccessor">
        /// The accessor of the main database; the caller owns it.
        /// </param>
        public SitesSystemContext(IDatabaseAccessor databaseAccessor)
        {
            this.databaseAccessor = databaseAccessor;
        }

        public IReadOnlyList<int> GetSystemIds(int siteId)
        {
            return this.databaseAccessor.GetTable<Systems>().Where(system => system.SiteId == siteId).Select(system => system.Id).ToList();
        }
    }
}
