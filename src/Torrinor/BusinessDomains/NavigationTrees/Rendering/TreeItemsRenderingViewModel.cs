/*
 * Pairs an enumerable of tree item contracts with an integer Total in one rendering model.
 */
using System.Collections.Generic;
using Torrinor.BusinessDomains.NavigationTrees.TreeBuildingService;

namespace Torrinor.BusinessDomains.NavigationTrees.Rendering
{
    public class TreeItemsRenderingViewModel
    {
        public IEnumerable<TreeItemDataContract> Items { get; set; }

        public int Total { get; set; }
    }
}
