namespace Torrinor.BusinessDomains.NavigationGroups.Rendering
{
    /// <summary>
    /// The placement of a node on its group, shared by text and animation nodes.
    /// </summary>
    public interface INodeRendering
    {
        /// <summary>
        /// The display index of the node, or null.
        /// </summary>
        int? DisplayIndex { get; }

        /// <summary>
        /// The height of the node.
        /// </summary>
        float Height { get; }

        /// <summary>
        /// The id of the node.
        /// </summary>
        long NodeId { get; }

        /// <summary>
        /// The distance of the node from the left of the group.
        /// </summary>
        float PositioningLeft { get; }

        /// <summary>
        /// The distance of the node from the top of the group.
        /// </summary>
        float PositioningTop { get; }

        /// <summary>
        /// The width of the node.
        /// </summary>
        float Width { get; }
    }
}
