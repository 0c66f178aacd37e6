namespace Torrinor.DataPersistence.NavigationGroups
{
    /// <summary>
    /// Finds the sites that navigation groups and their nodes belong to.
    /// </summary>
    public interface INavigationGroupSiteAccessor
    {
        /// <summary>
        /// The id of the site of the group, or null when there is no such group.
        /// </summary>
        /// <param name="groupId">
        /// The id of the group.
        /// </param>
        /// <returns>
        /// The site id or null.
        /// </returns>
        int? GetSiteIdForGroup(int groupId);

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
        int? GetSiteIdForNode(int nodeId);
    }
}
