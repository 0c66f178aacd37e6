namespace Torrinor.BusinessDomains.NavigationTrees
{
    /// <summary>
    /// Builds cached copies of the navigation trees.
    /// </summary>
    public interface ICachedTreeFactory
    {
    }
}
