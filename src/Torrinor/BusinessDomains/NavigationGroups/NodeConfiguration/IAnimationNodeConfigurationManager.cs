namespace Torrinor.BusinessDomains.NavigationGroups.NodeConfiguration
{
    /// <summary>
    /// Manages the configuration of the animation nodes of navigation groups.
    /// </summary>
    public interface IAnimationNodeConfigurationManager
    {
    }
}
