namespace Torrinor.BusinessDomains.NavigationGroups.NodeConfiguration
{
    /// <summary>
    /// The stored configuration of a animation node, or why there is none.
    /// </summary>
    public interface IAnimationNodeCurrentConfigurationResult : IConfigurationUpdateResult
    {
    }
}
