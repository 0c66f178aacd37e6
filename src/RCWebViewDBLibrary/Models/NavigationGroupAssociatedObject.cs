namespace RCWebViewDBLibrary.Models
{
    using System.Data.Linq;
    using System.Data.Linq.Mapping;
    using Newtonsoft.Json;
    using Torrinor.BusinessDomains.NavigationGroups.NodeConfiguration;
    using Torrinor.BusinessDomains.NavigationGroups.Rendering;

    /// <summary>
    /// An object linked to a node: the object a text node shows (index 0) and the one it links to
    /// (index 1), or the objects of an animation node's gels.
    /// </summary>
    [Table(Name = "NavigationGroupAssociatedObject")]
    public partial class NavigationGroupAssociatedObject : IAssociatedObjectData, IActionLink
    {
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

        [JsonIgnore]
        [Association(Name = "NavigationGroupNode_NavigationGroupAssociatedObject", Storage = "_NavigationGroupNode2", ThisKey = "NavigationGroupNodeId", OtherKey = "Id", IsForeignKey = true)]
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
