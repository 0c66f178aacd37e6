namespace Torrinor.BusinessDomains.NavigationGroups.NodeConfiguration
{
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// The outcome of a change or read of the configuration of a group's nodes.
    /// </summary>
    public class ConfigurationResult : IConfigurationAddResult, IAnimationNodeUpdateResult, IAnimationNodeCurrentConfigurationResult, ITextNodeCurrentConfigurationResult
    {
        public ConfigurationResultCode ResultCode { get; private set; }

        public string ErrorMessage { get; private set; }

        public IReadOnlyCollection<long?> NewNodeIds { get; private set; }

        public INodeConfiguration Configuration { get; private set; }

        /// <summary>
        /// The outcome of adding nodes: the new ids, or NotFound when the group does not exist.
        /// </summary>
        public static ConfigurationResult Added(IReadOnlyCollection<long?> newNodeIds)
        {
            return newNodeIds == null ? ConfigurationResult.NotFound("The group does not exist") : new ConfigurationResult { NewNodeIds = newNodeIds };
        }

        /// <summary>
        /// The outcome of changing nodes: NotFound names the requested nodes that were not changed.
        /// </summary>
        public static ConfigurationResult Changed(IEnumerable<long> requestedIds, IReadOnlyCollection<long> changedIds)
        {
            long[] missing = requestedIds.Except(changedIds).ToArray();
            return missing.Length == 0 ? new ConfigurationResult() : ConfigurationResult.NotFound("Nodes not on the group: " + string.Join(", ", missing));
        }

        /// <summary>
        /// The outcome of reading a node's configuration.
        /// </summary>
        public static ConfigurationResult Read(INodeConfiguration configuration)
        {
            return configuration == null ? ConfigurationResult.NotFound("The node is not on the group") : new ConfigurationResult { Configuration = configuration };
        }

        private static ConfigurationResult NotFound(string message)
        {
            return new ConfigurationResult { ResultCode = ConfigurationResultCode.NotFound, ErrorMessage = message };
        }
    }
}
