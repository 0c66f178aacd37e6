/*
 * Contract for changing and reading a group's animation nodes, where every outcome carries a
 * result code and a message instead of a bare value.
 */
namespace Torrinor.BusinessDomains.NavigationGroups.NodeConfiguration
{
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Manages the configuration of the animation nodes of navigation groups.
    /// </summary>
    public interface IAnimationNodeConfigurationManager
    {
        /// <summary>
        /// The result holds the new ids, or NotFound when the group does not exist.
        /// </summary>
        Task<IConfigurationAddResult> AddAnimationNodesAsync(int groupId, IEnumerable<IAnimationNodeUpdateData> nodes, CancellationToken token);

        /// <summary>
        /// The NodeId of each item picks the node to change.
        /// </summary>
        Task<IAnimationNodeUpdateResult> UpdateAnimationNodesConfigurationAsync(int groupId, IEnumerable<IAnimationNodeUpdateData> nodes, CancellationToken token);

        /// <summary>
        /// NotFound names the requested ids that were not on the group.
        /// </summary>
        Task<IConfigurationUpdateResult> DeleteAnimationNodesAsync(int groupId, IEnumerable<long> nodeIds, CancellationToken token);

        Task<IAnimationNodeCurrentConfigurationResult> GetAnimationNodeConfiguration(int groupId, int nodeId, CancellationToken token);
    }
}
