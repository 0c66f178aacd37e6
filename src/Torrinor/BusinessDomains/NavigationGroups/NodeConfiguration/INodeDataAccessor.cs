namespace Torrinor.BusinessDomains.NavigationGroups.NodeConfiguration
{
    using System.Collections.Generic;

    /// <summary>
    /// Reads and writes the nodes of one kind on navigation groups.
    /// </summary>
    public interface INodeDataAccessor<TData>
        where TData : INodeUpdateData
    {
        /// <summary>
        /// Adds the nodes to the group: their new ids, or null when the group does not exist.
        /// </summary>
        IReadOnlyCollection<long?> AddNodes(int groupId, IEnumerable<TData> nodes);

        /// <summary>
        /// Changes the nodes of the group: the ids of the nodes that were on it.
        /// </summary>
        IReadOnlyCollection<long> UpdateNodes(int groupId, IEnumerable<TData> nodes);

        /// <summary>
        /// Deletes the nodes from the group: the ids of the nodes that were on it.
        /// </summary>
        IReadOnlyCollection<long> DeleteNodes(int groupId, IEnumerable<long> nodeIds);

        /// <summary>
        /// The configuration of the node of the group, or null.
        /// </summary>
        INodeConfiguration GetNodeConfiguration(int groupId, long nodeId);
    }
}
