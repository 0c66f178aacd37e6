// Stand-in for a data contract of the tree-building service (WCF), whose proxy is not part of the
// program: the items under one parent of a navigation tree in a range of their order, with how
// many there are in all.

using System.Collections.Generic;

namespace Torrinor.BusinessDomains.NavigationTrees.TreeBuildingService
{
    /// <summary>
    /// The items under one parent in a range of their order, and how many there are in all.
    /// </summary>
    public class TreeOrderedItemsDataContract
    {
        public IEnumerable<TreeItemDataContract> RenderingTreeItems { get; set; }

        public int TotalItems { get; set; }
    }
}
