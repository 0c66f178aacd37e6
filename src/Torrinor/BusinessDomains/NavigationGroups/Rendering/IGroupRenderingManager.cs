namespace Torrinor.BusinessDomains.NavigationGroups.Rendering
{
    /// <summary>
    /// Manages the rendering of navigation groups.
    /// </summary>
    public interface IGroupRenderingManager
    {
    }
}
