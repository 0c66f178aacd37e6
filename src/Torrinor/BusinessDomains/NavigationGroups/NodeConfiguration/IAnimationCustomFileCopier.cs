namespace Torrinor.BusinessDomains.NavigationGroups.NodeConfiguration
{
    /// <summary>
    /// Copies the custom files of animations.
    /// </summary>
    public interface IAnimationCustomFileCopier
    {
    }
}
