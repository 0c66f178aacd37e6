namespace Torrinor.BusinessDomains.NavigationTrees
{
    /// <summary>
    /// Builds cached copies of the navigation trees.
    /// </summary>
    public interface ICachedTreeFactory
    {
        /// <summary>
        /// A copy of the stored tree as it is now.
        /// </summary>
        CachedTree Create(int treeId);
    }
}
