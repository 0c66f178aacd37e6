namespace Torrinor.BusinessDomains.NavigationGroups.Rendering
{
    using System.Collections.Generic;

    /// <summary>
    /// The rendering data of an animation node.
    /// </summary>
    public interface IAnimationNodeRendering : INodeRendering
    {
        /// <summary>
        /// The time the animation was last modified, in ticks.
        /// </summary>
        long AnimationLastModifiedTicks { get; }

        /// <summary>
        /// The name of the animation.
        /// </summary>
        string AnimationName { get; }

        /// <summary>
        /// Whether the node keeps its aspect ratio.
        /// </summary>
        bool AspectLocked { get; }

        /// <summary>
        /// The click destinations of the node by their index.
        /// </summary>
        IDictionary<int, IActionLink> ClickDestinationsMap { get; }

        /// <summary>
        /// The live data of the animation's gels, or null.
        /// </summary>
        ICollection<IDictionary<string, object>> GelData { get; }
    }
}
