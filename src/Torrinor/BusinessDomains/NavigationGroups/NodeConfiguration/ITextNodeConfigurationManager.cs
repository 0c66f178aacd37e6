/*
 * Contract for changing and reading a group's text nodes, where each outcome reports a result code
 * and an error message.
 */
namespace Torrinor.BusinessDomains.NavigationGroups.NodeConfiguration
{
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Manages the configuration of the text nodes of navigation groups.
    /// </summary>
    public interface ITextNodeConfigurationManager
    {
        /// <summary>
        /// The result gives the new ids, or NotFound for a missing group.
        /// </summary>
        Task<IConfigurationAddResult> AddTextNodesAsync(int groupId, IEnumerable<ITextNodeUpdateData> nodes, CancellationToken token);

        /// <summary>
        /// The NodeId of each item selects the node to change.
        /// </summary>
        Task<IConfigurationUpdateResult> UpdateGroupNodesAsync(int groupId, IEnumerable<ITextNodeUpdateData> nodes, CancellationToken token);

        /// <summary>
        /// NotFound lists the requested ids that were not removed.
        /// </summary>
        Task<IConfigurationUpdateResult> DeleteGroupNodesAsync(int groupId, IEnumerable<long> nodeIds, CancellationToken token);

        Task<ITextNodeCurrentConfigurationResult> GetTextNodeConfiguration(int groupId, int nodeId, CancellationToken token);
    }
}
