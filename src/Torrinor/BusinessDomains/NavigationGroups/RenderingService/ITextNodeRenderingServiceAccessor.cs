namespace Torrinor.BusinessDomains.NavigationGroups.RenderingService
{
    /// <summary>
    /// Reaches the rendering service for the text nodes of navigation groups.
    /// </summary>
    public interface ITextNodeRenderingServiceAccessor
    {
    }
}
