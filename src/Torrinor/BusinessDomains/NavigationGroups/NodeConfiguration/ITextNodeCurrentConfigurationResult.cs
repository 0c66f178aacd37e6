namespace Torrinor.BusinessDomains.NavigationGroups.NodeConfiguration
{
    /// <summary>
    /// The stored configuration of a text node, or why there is none.
    /// </summary>
    public interface ITextNodeCurrentConfigurationResult : IConfigurationUpdateResult
    {
        /// <summary>
        /// The node's configuration; null when the node is not on the group.
        /// </summary>
        INodeConfiguration Configuration { get; }
    }
}
