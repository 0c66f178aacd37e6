namespace Torrinor.BusinessDomains.NavigationGroups.NodeConfiguration
{
    using System.Collections.Generic;

    /// <summary>
    /// Adds and deletes the animation nodes of navigation groups.
    /// </summary>
    public interface IAnimationNodeDataAccessor
    {
        /// <summary>
        /// Adds the nodes to the group: their new ids, or null when the group does not exist.
        /// </summary>
        IReadOnlyCollection<long?> AddNodes(int groupId, IEnumerable<IAnimationNodeUpdateData> nodes);

        /// <summary>
        /// Deletes the nodes from the group: the ids of the nodes that were on it.
        /// </summary>
        IReadOnlyCollection<long> DeleteNodes(int groupId, IEnumerable<long> nodeIds);
    }
}
