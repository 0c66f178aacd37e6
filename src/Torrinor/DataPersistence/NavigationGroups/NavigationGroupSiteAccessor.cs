namespace Torrinor.DataPersistence.NavigationGroups
{
    using System.Linq;
    using RCWebViewDBLibrary.Database_Accessors;
    using RCWebViewDBLibrary.Models;

    /// <summary>
    /// Finds the sites that navigation groups and their nodes belong to in the main database.
    /// </summary>
    public class NavigationGroupSiteAccessor : INavigationGroupSiteAccessor
    {
        private readonly IDatabaseAccessor databaseAccessor;

        /// <summary>
        /// Initializes a new instance of the <see cref="NavigationGroupSiteAccessor"/> class.
        /// </summary>
        /// <param name="databaseAccessor">
        /// The accessor of the main database; the caller owns it.
        /// </param>
        public NavigationGroupSiteAccessor(IDatabaseAccessor databaseAccessor)
        {
            this.databaseAccessor = databaseAccessor;
        }

        /// <summary>
        /// The id of the site of the group, or null when there is no such group.
        /// </summary>
        /// <param name="groupId">
        /// The id of the group.
        /// </param>
        /// <returns>
        /// The site id or null.
        /// </returns>
        public int? GetSiteIdForGroup(int groupId)
        {
            return this.databaseAccessor.GetTable<NavigationGroup>()
                .Where(navigationGroup => navigationGroup.Id == groupId)
                .Select(navigationGroup => (int?)navigationGroup.SiteId)
                .FirstOrDefault();
        }

        /// <summary>
        /// The id of the site of the group that the node is placed on, or null when there is no
        /// such node.
        /// </summary>
        /// <param name="nodeId">
        /// The id of the node.
        /// </param>
        /// <returns>
        /// The site id or null.
        /// </returns>
        public int? GetSiteIdForNode(int nodeId)
        {
            return (from node in this.databaseAccessor.GetTable<NavigationGroupNode>()
                    join navigationGroup in this.databaseAccessor.GetTable<NavigationGroup>()
                        on node.NavigationGroupId equals navigationGroup.Id
                    where node.Id == nodeId
                    select (int?)navigationGroup.SiteId).FirstOrDefault();
        }
    }
}
