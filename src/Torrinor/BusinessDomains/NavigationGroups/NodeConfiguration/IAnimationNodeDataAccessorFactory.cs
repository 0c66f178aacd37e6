namespace Torrinor.BusinessDomains.NavigationGroups.NodeConfiguration
{
    /// <summary>
    /// Creates the accessors of the animation nodes of navigation groups.
    /// </summary>
    public interface IAnimationNodeDataAccessorFactory
    {
        IAnimationNodeDataAccessor GetDataAccessor();
    }
}
