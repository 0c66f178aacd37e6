namespace Torrinor.BusinessDomains.NavigationGroups.RenderingService
{
    /// <summary>
    /// Reaches the rendering service for the animation nodes of navigation groups.
    /// </summary>
    public interface IAnimationNodeRenderingServiceAccessor
    {
    }
}
