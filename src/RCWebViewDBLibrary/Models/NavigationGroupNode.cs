namespace RCWebViewDBLibrary.Models
{
    using System.Data.Linq.Mapping;

    /// <summary>
    /// A node (text or animation) placed on a navigation group.
    /// </summary>
    [Table(Name = "NavigationGroupNode")]
    public partial class NavigationGroupNode
    {
        [Column(IsPrimaryKey = true, IsDbGenerated = true)]
        public long Id { get; set; }

        /// <summary>
        /// The group the node is placed on.
        /// </summary>
        [Column]
        public int NavigationGroupId { get; set; }
    }
}
