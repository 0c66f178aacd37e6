namespace Torrinor.BusinessDomains.NavigationGroups.NodeConfiguration
{
    /// <summary>
    /// Provides the configuration of the animation nodes of navigation groups.
    /// </summary>
    public interface IAnimationNodeConfigurationProvider
    {
        /// <summary>
        /// The configuration of the animation node of the group, or null.
        /// </summary>
        INodeConfiguration GetAnimationNodeConfiguration(int groupId, long nodeId);
    }
}
