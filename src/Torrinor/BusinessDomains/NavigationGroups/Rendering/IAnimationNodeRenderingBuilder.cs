namespace Torrinor.BusinessDomains.NavigationGroups.Rendering
{
    /// <summary>
    /// Builds the rendering data of the animation nodes of navigation groups.
    /// </summary>
    public interface IAnimationNodeRenderingBuilder
    {
    }
}
