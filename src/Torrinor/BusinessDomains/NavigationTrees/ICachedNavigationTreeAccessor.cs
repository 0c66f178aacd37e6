namespace Torrinor.BusinessDomains.NavigationTrees
{
    using System.Collections.Generic;
    using Torrinor.BusinessDomains.NavigationTrees.TreeBuildingService;

    /// <summary>
    /// Reads the stored navigation trees from which cached trees are built.
    /// </summary>
    public interface ICachedNavigationTreeAccessor
    {
        /// <summary>
        /// The stored items of the tree, those under one parent in their order.
        /// </summary>
        IList<TreeItemDataContract> GetTreeItems(int treeId);
    }
}
