namespace Torrinor.BusinessDomains.NavigationGroups.NodeConfiguration
{
    /// <summary>
    /// A special attribute an animation is configured with.
    /// </summary>
    public interface IAnimationNodeAttribute
    {
        string Name { get; }

        string Value { get; }
    }
}
