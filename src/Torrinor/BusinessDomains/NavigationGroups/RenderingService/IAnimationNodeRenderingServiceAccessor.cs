namespace Torrinor.BusinessDomains.NavigationGroups.RenderingService
{
    using System.Collections.Generic;
    using Torrinor.BusinessDomains.NavigationGroups.Rendering;

    /// <summary>
    /// Reaches the rendering service for the animation nodes of navigation groups.
    /// </summary>
    public interface IAnimationNodeRenderingServiceAccessor
    {
        /// <summary>
        /// The animation nodes of the group, with the live data of their gels' objects.
        /// </summary>
        IEnumerable<IAnimationNodeRendering> GetAnimationNodeRenderingData(int groupId);
    }
}
