namespace Torrinor.BusinessDomains.NavigationGroups.NodeConfiguration
{
    /// <summary>
    /// The configuration that a node is rendered with.
    /// </summary>
    public interface INodeConfiguration
    {
    }
}
