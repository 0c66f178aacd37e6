namespace Torrinor.BusinessDomains.NavigationGroups.NodeConfiguration
{
    using System.Collections.Generic;

    /// <summary>
    /// The configuration that a node is rendered with, as it is stored.
    /// </summary>
    public interface INodeConfiguration
    {
        long NodeId { get; }

        float PositioningLeft { get; }

        float PositioningTop { get; }

        float Width { get; }

        float Height { get; }

        int? DisplayIndex { get; }

        string DisplayText { get; }

        string HintText { get; }

        string AnimationName { get; }

        bool AspectLocked { get; }

        INodeFont NodeFont { get; }

        /// <summary>
        /// The objects linked to the node, by their index.
        /// </summary>
        IEnumerable<IAssociatedObjectData> LinkedObjects { get; }

        IEnumerable<IAssociatedObjectData> ClickDestinations { get; }

        /// <summary>
        /// The special attributes of an animation node, by name.
        /// </summary>
        IDictionary<string, string> Attributes { get; }
    }
}
