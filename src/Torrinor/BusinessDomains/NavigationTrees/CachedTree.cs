namespace Torrinor.BusinessDomains.NavigationTrees
{
    using System.Collections.Generic;
    using System.Linq;
    using Torrinor.BusinessDomains.NavigationTrees.TreeBuildingService;

    /// <summary>
    /// A copy of a stored navigation tree, edited apart from the stored tree. The items under one
    /// parent are in the order they have in Items.
    /// </summary>
    public class CachedTree
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CachedTree"/> class.
        /// </summary>
        /// <param name="treeId">
        /// The id of the stored tree.
        /// </param>
        /// <param name="items">
        /// The items of the tree, those under one parent in their order.
        /// </param>
        public CachedTree(int treeId, IEnumerable<TreeItemDataContract> items)
        {
            this.TreeId = treeId;
            this.Items = items.ToList();
        }

        public int TreeId { get; }

        public List<TreeItemDataContract> Items { get; }

        /// <summary>
        /// The items under the parent, in their order; the root items for a null parent.
        /// </summary>
        public List<TreeItemDataContract> GetChildren(string parentId)
        {
            return this.Items.Where(item => item.ParentId == parentId).ToList();
        }
    }
}
