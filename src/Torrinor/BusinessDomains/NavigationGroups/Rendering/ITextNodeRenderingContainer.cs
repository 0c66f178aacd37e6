namespace Torrinor.BusinessDomains.NavigationGroups.Rendering
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// The text nodes of a group to render, with the time of the latest change among the
    /// group's text nodes (DateTime.MinValue when it has none).
    /// </summary>
    public interface ITextNodeRenderingContainer
    {
        IEnumerable<ITextNodeRendering> DisplayNodes { get; }

        DateTime LastUpdated { get; }
    }
}
