namespace RCWebViewDBLibrary.Models
{
    using System.Data.Linq.Mapping;

    /// <summary>
    /// An item of a navigation tree. The item's parent is the item of the same tree whose ItemId
    /// is its ParentItemId (none at the root); the items under one parent are in the order of
    /// their Position.
    /// </summary>
    [Table(Name = "NavigationTreeItem")]
    public partial class NavigationTreeItem
    {
        [Column(IsPrimaryKey = true)]
        public int NavigationTreeId { get; set; }

        [Column(IsPrimaryKey = true, CanBeNull = false)]
        public string ItemId { get; set; }

        [Column]
        public string ParentItemId { get; set; }

        [Column]
        public int Position { get; set; }

        [Column]
        public string DisplayName { get; set; }

        [Column]
        public string IconFileName { get; set; }

        [Column]
        public int? IconId { get; set; }

        [Column]
        public string PointMnemonic { get; set; }

        [Column]
        public string PointType { get; set; }

        [Column]
        public int? SystemId { get; set; }

        [Column]
        public string UrlPath { get; set; }
    }
}
