namespace Torrinor.BusinessDomains.NavigationTrees
{
    /// <summary>
    /// Copies a navigation tree onto another.
    /// </summary>
    public interface INavigationTreeCopier
    {
        /// <summary>
        /// Makes the items of one tree copies of those of another.
        /// </summary>
        void CopyTree(int copyFromTreeId, int copyToTreeId);
    }
}
