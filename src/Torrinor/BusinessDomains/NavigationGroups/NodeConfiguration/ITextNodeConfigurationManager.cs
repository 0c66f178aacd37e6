namespace Torrinor.BusinessDomains.NavigationGroups.NodeConfiguration
{
    /// <summary>
    /// Manages the configuration of the text nodes of navigation groups.
    /// </summary>
    public interface ITextNodeConfigurationManager
    {
    }
}
