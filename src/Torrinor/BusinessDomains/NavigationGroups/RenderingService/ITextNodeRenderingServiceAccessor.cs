namespace Torrinor.BusinessDomains.NavigationGroups.RenderingService
{
    using System;
    using Torrinor.BusinessDomains.NavigationGroups.Rendering;

    /// <summary>
    /// Reaches the rendering service for the text nodes of navigation groups.
    /// </summary>
    public interface ITextNodeRenderingServiceAccessor
    {
        /// <summary>
        /// The text nodes of the group that changed after the time, rendered with the live values
        /// of their objects.
        /// </summary>
        ITextNodeRenderingContainer GetTextNodeRenderingData(int groupId, DateTime updatedSince);
    }
}
