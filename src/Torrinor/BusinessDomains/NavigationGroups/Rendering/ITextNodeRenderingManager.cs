namespace Torrinor.BusinessDomains.NavigationGroups.Rendering
{
    /// <summary>
    /// Manages the rendering of the text nodes of navigation groups.
    /// </summary>
    public interface ITextNodeRenderingManager
    {
    }
}
