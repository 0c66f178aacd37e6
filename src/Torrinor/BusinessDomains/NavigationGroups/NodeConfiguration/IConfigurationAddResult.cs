namespace Torrinor.BusinessDomains.NavigationGroups.NodeConfiguration
{
    using System.Collections.Generic;

    /// <summary>
    /// The outcome of adding nodes to a group.
    /// </summary>
    public interface IConfigurationAddResult : IConfigurationUpdateResult
    {
        /// <summary>
        /// The ids of the new nodes, in the order they were given.
        /// </summary>
        IReadOnlyCollection<long?> NewNodeIds { get; }
    }
}
