namespace Torrinor.BusinessDomains.NavigationGroups.NodeConfiguration
{
    using System.Collections.Generic;

    /// <summary>
    /// Changes the animation nodes of navigation groups.
    /// </summary>
    public interface IAnimationNodeUpdater
    {
        /// <summary>
        /// Changes the nodes of the group: the ids of the nodes that were on it.
        /// </summary>
        IReadOnlyCollection<long> UpdateNodes(int groupId, IEnumerable<IAnimationNodeUpdateData> nodes);
    }
}
