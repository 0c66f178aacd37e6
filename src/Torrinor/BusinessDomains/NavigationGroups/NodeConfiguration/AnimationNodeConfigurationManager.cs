/*
 * Carries out adds, updates and deletes of a group's animation nodes, and reads one node's stored
 * configuration, then turns each raw outcome into a ConfigurationResult. Adds and deletes go
 * through an accessor from dataAccessorFactory, updates through an updater from updaterFactory,
 * and reads through configurationProvider. Each change is audited before its result is built. All
 * work runs synchronously before an already-completed task is returned.
 */
namespace Torrinor.BusinessDomains.NavigationGroups.NodeConfiguration
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using Torrinor.BusinessDomains.AuditLogging;
    using Torrinor.WebApp.BootStrapper.NavigationGroups;

    /// <summary>
    /// Manages the configuration of the animation nodes of navigation groups; every change is
    /// audited.
    /// </summary>
    public class AnimationNodeConfigurationManager : IAnimationNodeConfigurationManager
    {
        private readonly IAnimationNodeDataAccessorFactory dataAccessorFactory;

        /// <summary>
        /// A concrete factory, asked for an updater on every update call.
        /// </summary>
        private readonly AnimationNodeUpdaterFactory updaterFactory;

        private readonly IAnimationNodeConfigurationProvider configurationProvider;

        private readonly INavigationGroupConfigurationAuditLogger auditLogger;

        /// <summary>
        /// Initializes a new instance of the <see cref="AnimationNodeConfigurationManager"/> class.
        /// </summary>
        /// <param name="dataAccessorFactory">
        /// Creates the accessors that add and delete animation nodes.
        /// </param>
        /// <param name="updaterFactory">
        /// Creates the updaters that change animation nodes.
        /// </param>
        /// <param name="configurationProvider">
        /// Reads the configuration of animation nodes.
        /// </param>
        /// <param name="auditLogger">
        /// Audits the changes.
        /// </param>
        public AnimationNodeConfigurationManager(IAnimationNodeDataAccessorFactory dataAccessorFactory, AnimationNodeUpdaterFactory updaterFactory, IAnimationNodeConfigurationProvider configurationProvider, INavigationGroupConfigurationAuditLogger auditLogger)
        {
            this.dataAccessorFactory = dataAccessorFactory;
            this.updaterFactory = updaterFactory;
            this.configurationProvider = configurationProvider;
            this.auditLogger = auditLogger;
        }

        public Task<IConfigurationAddResult> AddAnimationNodesAsync(int groupId, IEnumerable<IAnimationNodeUpdateData> nodes, CancellationToken token)
        {
            // Null from the accessor means the group was not found.
            IReadOnlyCollection<long?> newNodeIds = this.dataAccessorFactory.GetDataAccessor().AddNodes(groupId, nodes);
            // When the group is missing, nothing is audited, and Added turns the null into
            // NotFound.
            if (newNodeIds != null)
            {
                // Each id is unwrapped with Value, so the audit gets plain longs.
                this.auditLogger.NodesAdded(groupId, newNodeIds.Select(id => id.Value));
            }

            // Success carries the new ids; the default result code is Success because NotFound is
            // set only for the missing-group case.
            return Task.FromResult<IConfigurationAddResult>(ConfigurationResult.Added(newNodeIds));
        }

        public Task<IAnimationNodeUpdateResult> UpdateAnimationNodesConfigurationAsync(int groupId, IEnumerable<IAnimationNodeUpdateData> nodes, CancellationToken token)
        {
            // The updater reports only the ids that were on the group, and only those are audited.
            IReadOnlyCollection<long> updatedIds = this.updaterFactory.GetUpdater().UpdateNodes(groupId, nodes);
            this.auditLogger.NodesUpdated(groupId, updatedIds);
            // The requested ids are read again from nodes and compared with the updated ones:
            // requesting 3, 5 and 7 when only 3 and 7 were updated gives NotFound with "Nodes not
            // on the group: 5".
            return Task.FromResult<IAnimationNodeUpdateResult>(ConfigurationResult.Changed(nodes.Select(node => node.NodeId), updatedIds));
        }

        public Task<IConfigurationUpdateResult> DeleteAnimationNodesAsync(int groupId, IEnumerable<long> nodeIds, CancellationToken token)
        {
            IReadOnlyCollection<long> deletedIds = this.dataAccessorFactory.GetDataAccessor().DeleteNodes(groupId, nodeIds);
            // Deletes are audited even when some requested ids were missing, but only the ids
            // actually removed are logged.
            this.auditLogger.NodesDeleted(groupId, deletedIds);
            return Task.FromResult<IConfigurationUpdateResult>(ConfigurationResult.Changed(nodeIds, deletedIds));
        }

        public Task<IAnimationNodeCurrentConfigurationResult> GetAnimationNodeConfiguration(int groupId, int nodeId, CancellationToken token)
        {
            // The int node id widens to the provider's long, and a null configuration becomes
            // NotFound.
            return Task.FromResult<IAnimationNodeCurrentConfigurationResult>(ConfigurationResult.Read(this.configurationProvider.GetAnimationNodeConfiguration(groupId, nodeId)));
        }
    }
}
