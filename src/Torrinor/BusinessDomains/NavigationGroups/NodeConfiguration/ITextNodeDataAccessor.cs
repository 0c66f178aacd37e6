namespace Torrinor.BusinessDomains.NavigationGroups.NodeConfiguration
{
    /// <summary>
    /// Reads and writes the text nodes of navigation groups.
    /// </summary>
    public interface ITextNodeDataAccessor : INodeDataAccessor<ITextNodeUpdateData>
    {
    }
}
