namespace Torrinor.BusinessDomains.NavigationGroups.NodeConfiguration
{
    /// <summary>
    /// A text node to add or change; a null link or font is left as it is.
    /// </summary>
    public interface ITextNodeUpdateData : INodeUpdateData
    {
        /// <summary>
        /// The object whose value the node shows.
        /// </summary>
        IAssociatedObjectData PrimaryLink { get; }

        /// <summary>
        /// The object the node opens when clicked.
        /// </summary>
        IAssociatedObjectData SecondaryLink { get; }

        INodeFont UpdatedNodeFont { get; }
    }
}
