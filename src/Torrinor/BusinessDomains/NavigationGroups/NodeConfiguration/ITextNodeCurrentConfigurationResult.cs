namespace Torrinor.BusinessDomains.NavigationGroups.NodeConfiguration
{
    /// <summary>
    /// The stored configuration of a text node, or why there is none.
    /// </summary>
    public interface ITextNodeCurrentConfigurationResult : IConfigurationUpdateResult
    {
    }
}
