namespace Torrinor.BusinessDomains.NavigationTrees.TreeBuildingService
{
    /// <summary>
    /// A navigation tree item as the tree-building service hands it over: what it shows and its
    /// place in the tree.
    /// </summary>
    public class TreeItemDataContract : ITreeItemData
    {
        public string DisplayName { get; set; }

        public string IconFileName { get; set; }

        public int? IconId { get; set; }

        /// <summary>
        /// The TreeItemId of the item's parent; null at the root of the tree.
        /// </summary>
        public string ParentId { get; set; }

        public string PointMnemonic { get; set; }

        public string PointType { get; set; }

        public int? SystemId { get; set; }

        public string TreeItemId { get; set; }

        public string UrlPath { get; set; }
    }
}
