namespace Torrinor.BusinessDomains.NavigationTrees
{
    /// <summary>
    /// Reads the stored navigation trees from which cached trees are built.
    /// </summary>
    public interface ICachedNavigationTreeAccessor
    {
    }
}
