namespace Torrinor.BusinessDomains.NavigationGroups.NodeConfiguration
{
    /// <summary>
    /// The stored configuration of a animation node, or why there is none.
    /// </summary>
    public interface IAnimationNodeCurrentConfigurationResult : IConfigurationUpdateResult
    {
        /// <summary>
        /// The node's configuration; null when the node is not on the group.
        /// </summary>
        INodeConfiguration Configuration { get; }
    }
}
