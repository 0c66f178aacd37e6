namespace Torrinor.BusinessDomains.NavigationGroups.Rendering
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// The text nodes of a group to render, with the time of the latest change.
    /// </summary>
    public class TextNodeRenderingContainer : ITextNodeRenderingContainer
    {
        public TextNodeRenderingContainer(IEnumerable<ITextNodeRendering> displayNodes, DateTime lastUpdated)
        {
            this.DisplayNodes = displayNodes;
            this.LastUpdated = lastUpdated;
        }

        public IEnumerable<ITextNodeRendering> DisplayNodes { get; }

        public DateTime LastUpdated { get; }
    }
}
