/*
 * LINQ to SQL row of the HierarchicalBlockMap table that links a parent block id to a child block
 * id, so blocks can nest.
 */
namespace RCWebViewDBLibrary.Models
{
    using System.Data.Linq.Mapping;

    /// <summary>
    /// A block inside another block.
    /// </summary>
    [Table(Name = "HierarchicalBlockMap")]
    public partial class HierarchicalBlockMap
    {
        [Column(IsPrimaryKey = true, IsDbGenerated = true)]
        public int Id { get; set; }

        [Column]
        public int ParentBlockId { get; set; }

        /// <summary>
        /// Nullable, unlike the parent id, so a row may name a parent with no child.
        /// </summary>
        [Column]
        public int? ChildBlockId { get; set; }
    }
}
