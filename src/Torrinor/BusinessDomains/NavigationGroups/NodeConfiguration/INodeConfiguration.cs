namespace Torrinor.BusinessDomains.NavigationGroups.NodeConfiguration
{
    /// <summary>
    /// The configuration that a node is rendered with, as it is stored.
    /// </summary>
    public interface INodeConfiguration
    {
    }
}
