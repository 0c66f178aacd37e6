namespace RCWebViewDBLibrary.Models
{
    using System.Data.Linq.Mapping;

    /// <summary>
    /// A navigation tree of a site. Its items are the NavigationTreeItem rows that name it.
    /// </summary>
    [Table(Name = "NavigationTree")]
    public partial class NavigationTree
    {
        [Column(IsPrimaryKey = true, IsDbGenerated = true)]
        public int Id { get; set; }

        /// <summary>
        /// The site the tree belongs to.
        /// </summary>
        [Column]
        public int SiteId { get; set; }

        [Column(CanBeNull = false)]
        public string Name { get; set; }
    }
}
