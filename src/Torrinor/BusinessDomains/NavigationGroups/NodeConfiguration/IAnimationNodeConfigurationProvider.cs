namespace Torrinor.BusinessDomains.NavigationGroups.NodeConfiguration
{
    /// <summary>
    /// Provides the configuration of the animation nodes of navigation groups.
    /// </summary>
    public interface IAnimationNodeConfigurationProvider
    {
    }
}
