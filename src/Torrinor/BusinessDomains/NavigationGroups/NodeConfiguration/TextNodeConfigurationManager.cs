/*
 * Applies adds, updates and deletes to a group's text nodes and reads one node's stored
 * configuration. A single text node accessor handles every read and write. Each change is audited
 * before the outcome becomes a ConfigurationResult. Work is done synchronously and handed back as
 * a completed task.
 */
namespace Torrinor.BusinessDomains.NavigationGroups.NodeConfiguration
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using Torrinor.BusinessDomains.AuditLogging;

    /// <summary>
    /// Manages the configuration of the text nodes of navigation groups; every change is audited.
    /// </summary>
    public class TextNodeConfigurationManager : ITextNodeConfigurationManager
    {
        private readonly ITextNodeDataAccessor textNodeDataAccessor;

        private readonly INavigationGroupConfigurationAuditLogger auditLogger;

        /// <summary>
        /// Initializes a new instance of the <see cref="TextNodeConfigurationManager"/> class.
        /// </summary>
        /// <param name="textNodeDataAccessor">
        /// Reads and writes the text nodes.
        /// </param>
        /// <param name="auditLogger">
        /// Audits the changes.
        /// </param>
        public TextNodeConfigurationManager(ITextNodeDataAccessor textNodeDataAccessor, INavigationGroupConfigurationAuditLogger auditLogger)
        {
            this.textNodeDataAccessor = textNodeDataAccessor;
            this.auditLogger = auditLogger;
        }

        public Task<IConfigurationAddResult> AddTextNodesAsync(int groupId, IEnumerable<ITextNodeUpdateData> nodes, CancellationToken token)
        {
            // Null means the group was not found, so nothing is audited and Added yields NotFound.
            IReadOnlyCollection<long?> newNodeIds = this.textNodeDataAccessor.AddNodes(groupId, nodes);
            if (newNodeIds != null)
            {
                this.auditLogger.NodesAdded(groupId, newNodeIds.Select(id => id.Value));
            }

            return Task.FromResult<IConfigurationAddResult>(ConfigurationResult.Added(newNodeIds));
        }

        public Task<IConfigurationUpdateResult> UpdateGroupNodesAsync(int groupId, IEnumerable<ITextNodeUpdateData> nodes, CancellationToken token)
        {
            IReadOnlyCollection<long> updatedIds = this.textNodeDataAccessor.UpdateNodes(groupId, nodes);
            // Only the ids the accessor reports as on the group are audited.
            this.auditLogger.NodesUpdated(groupId, updatedIds);
            // Any requested id missing from updatedIds makes the result NotFound and names that
            // id. Repeated requested ids are named once, because Except yields distinct values.
            return Task.FromResult<IConfigurationUpdateResult>(ConfigurationResult.Changed(nodes.Select(node => node.NodeId), updatedIds));
        }

        public Task<IConfigurationUpdateResult> DeleteGroupNodesAsync(int groupId, IEnumerable<long> nodeIds, CancellationToken token)
        {
            IReadOnlyCollection<long> deletedIds = this.textNodeDataAccessor.DeleteNodes(groupId, nodeIds);
            // Only removed ids are audited, and ids not on the group show up in the NotFound
            // message instead.
            this.auditLogger.NodesDeleted(groupId, deletedIds);
            return Task.FromResult<IConfigurationUpdateResult>(ConfigurationResult.Changed(nodeIds, deletedIds));
        }

        public Task<ITextNodeCurrentConfigurationResult> GetTextNodeConfiguration(int groupId, int nodeId, CancellationToken token)
        {
            // The int node id widens to long, and a null configuration means NotFound.
            return Task.FromResult<ITextNodeCurrentConfigurationResult>(ConfigurationResult.Read(this.textNodeDataAccessor.GetNodeConfiguration(groupId, nodeId)));
        }
    }
}
