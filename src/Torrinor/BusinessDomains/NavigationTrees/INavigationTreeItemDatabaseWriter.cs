namespace Torrinor.BusinessDomains.NavigationTrees
{
    /// <summary>
    /// Writes navigation tree items to the database.
    /// </summary>
    public interface INavigationTreeItemDatabaseWriter
    {
        /// <summary>
        /// Makes the stored items of the tree those of the cached tree, in its order.
        /// </summary>
        void WriteTreeItems(CachedTree tree);
    }
}
