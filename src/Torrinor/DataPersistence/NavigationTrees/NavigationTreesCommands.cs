namespace Torrinor.DataPersistence.NavigationTrees
{
    using Torrinor.BusinessDomains.NavigationTrees;

    /// <summary>
    /// Copies navigation trees and resets the trees of sites' clients in the database.
    /// </summary>
    public class NavigationTreesCommands : INavigationTreeCopier, IResetClientSiteTree
    {
        private readonly INavigationTreesDatabaseContextProvider databaseContextProvider;

        /// <summary>
        /// Initializes a new instance of the <see cref="NavigationTreesCommands"/> class.
        /// </summary>
        /// <param name="databaseContextProvider">
        /// Gives the database context of the navigation trees.
        /// </param>
        public NavigationTreesCommands(INavigationTreesDatabaseContextProvider databaseContextProvider)
        {
            this.databaseContextProvider = databaseContextProvider;
        }

        /// <summary>
        /// Makes the items of the tree copyToTreeId copies of those of copyFromTreeId, with their
        /// identifiers and places.
        /// </summary>
        public void CopyTree(int copyFromTreeId, int copyToTreeId)
        {
            var copy = new CachedTree(copyToTreeId, new NavigationTreesQueries(this.databaseContextProvider).GetTreeItems(copyFromTreeId));
            new NavigationTreeItemDatabaseWriter(this.databaseContextProvider).WriteTreeItems(copy);
        }

        /// <summary>
        /// Takes the site's client trees out of the job-data cache, where they are kept with the
        /// site's path; the next read builds them again.
        /// </summary>
        /// <param name="siteId">
        /// The site.
        /// </param>
        public void Reset(int siteId)
        {
            RCWebViewDBLibrary.Database_Accessors.JobDataAccessor.InsertSiteUserAdminTreeRecords(null, siteId);
        }
    }
}
