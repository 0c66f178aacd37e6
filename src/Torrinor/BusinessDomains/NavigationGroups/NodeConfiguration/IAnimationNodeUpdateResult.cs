namespace Torrinor.BusinessDomains.NavigationGroups.NodeConfiguration
{
    /// <summary>
    /// The outcome of updating animation nodes.
    /// </summary>
    public interface IAnimationNodeUpdateResult : IConfigurationUpdateResult
    {
    }
}
