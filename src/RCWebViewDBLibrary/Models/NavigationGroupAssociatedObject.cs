namespace RCWebViewDBLibrary.Models
{
    using System.Data.Linq;
    using System.Data.Linq.Mapping;

    /// <summary>
    /// A system object whose values a node of a navigation group shows.
    /// </summary>
    [Table(Name = "NavigationGroupAssociatedObject")]
    public partial class NavigationGroupAssociatedObject
    {
        private EntityRef<NavigationGroupNode> _NavigationGroupNode2;

        public NavigationGroupAssociatedObject()
        {
            this._NavigationGroupNode2 = default(EntityRef<NavigationGroupNode>);
        }

        [Column(IsPrimaryKey = true, IsDbGenerated = true)]
        public long Id { get; set; }

        [Column]
        public long NavigationGroupNodeId { get; set; }

        [Column]
        public int? SystemId { get; set; }

        [Column]
        public string Mnemonic { get; set; }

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
                this.NavigationGroupNodeId = value == null ? default(long) : value.Id;
            }
        }
    }
}
