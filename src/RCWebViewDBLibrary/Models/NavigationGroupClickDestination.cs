/*
 * Maps a LINQ to SQL row that ties a navigation group node to one object by its AssociationIndex,
 * naming the object by SystemId and Mnemonic. The row links to its node through
 * NavigationGroupNodeId matching the node's Id.
 */
namespace RCWebViewDBLibrary.Models
{
    using System.Data.Linq;
    using System.Data.Linq.Mapping;
    using Newtonsoft.Json;
    using Torrinor.BusinessDomains.NavigationGroups.NodeConfiguration;
    using Torrinor.BusinessDomains.NavigationGroups.Rendering;

    /// <summary>
    /// An object an animation node's click destination opens, by its index.
    /// </summary>
    [Table(Name = "NavigationGroupClickDestination")]
    public partial class NavigationGroupClickDestination : IAssociatedObjectData, IActionLink
    {
        /// <summary>
        /// The association's Storage names this field, so LINQ to SQL loads the linked node into it
        /// directly rather than through the property.
        /// </summary>
        private EntityRef<NavigationGroupNode> _NavigationGroupNode2;

        [Column(IsPrimaryKey = true, IsDbGenerated = true)]
        public long Id { get; set; }

        [Column]
        public long NavigationGroupNodeId { get; set; }

        [Column]
        public int AssociationIndex { get; set; }

        [Column]
        public int? SystemId { get; set; }

        [Column]
        public string Mnemonic { get; set; }

        /// <summary>
        /// JsonIgnore leaves the parent node out when this row is serialized to JSON.
        /// </summary>
        [JsonIgnore]
        [Association(Name = "NavigationGroupNode_NavigationGroupClickDestination", Storage = "_NavigationGroupNode2", ThisKey = "NavigationGroupNodeId", OtherKey = "Id", IsForeignKey = true)]
        public NavigationGroupNode NavigationGroupNode2
        {
            get
            {
                return this._NavigationGroupNode2.Entity;
            }

            set
            {
                this._NavigationGroupNode2.Entity = value;
            }
        }
    }
}
