namespace Torrinor.BusinessDomains.NavigationGroups.Rendering
{
    using Torrinor.BusinessDomains.NavigationGroups.NodeConfiguration;

    /// <summary>
    /// The rendering data of a text node.
    /// </summary>
    public interface ITextNodeRendering : INodeRendering
    {
        /// <summary>
        /// The link the node follows when clicked, or null.
        /// </summary>
        IActionLink ActionLink { get; }

        /// <summary>
        /// The text the node shows.
        /// </summary>
        string DisplayText { get; }

        /// <summary>
        /// Whether the value the node shows can be edited.
        /// </summary>
        bool Editable { get; }

        /// <summary>
        /// The hint shown for the node.
        /// </summary>
        string HintText { get; }

        /// <summary>
        /// Whether the object the node shows is in fault.
        /// </summary>
        bool InFault { get; }

        /// <summary>
        /// Whether the object the node shows is in manual.
        /// </summary>
        bool InManual { get; }

        /// <summary>
        /// The font of the node's text, or null.
        /// </summary>
        INodeFont NodeFont { get; }

        /// <summary>
        /// The configuration the node is rendered with.
        /// </summary>
        INodeConfiguration RenderInfo { get; }
    }
}
