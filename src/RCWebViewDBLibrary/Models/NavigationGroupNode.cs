namespace RCWebViewDBLibrary.Models
{
    using System;
    using System.Data.Linq.Mapping;

    /// <summary>
    /// A node (text or animation) placed on a navigation group.
    /// </summary>
    [Table(Name = "NavigationGroupNode")]
    public partial class NavigationGroupNode
    {
        /// <summary>
        /// The NodeType of text nodes.
        /// </summary>
        public const byte TextNode = 0;

        /// <summary>
        /// The NodeType of animation nodes.
        /// </summary>
        public const byte AnimationNode = 1;

        [Column(IsPrimaryKey = true, IsDbGenerated = true)]
        public long Id { get; set; }

        /// <summary>
        /// The group the node is placed on.
        /// </summary>
        [Column]
        public int NavigationGroupId { get; set; }

        [Column]
        public byte NodeType { get; set; }

        [Column]
        public float PositioningLeft { get; set; }

        [Column]
        public float PositioningTop { get; set; }

        [Column]
        public float Width { get; set; }

        [Column]
        public float Height { get; set; }

        [Column]
        public int? DisplayIndex { get; set; }

        /// <summary>
        /// The text a text node shows when it has no linked object.
        /// </summary>
        [Column]
        public string DisplayText { get; set; }

        [Column]
        public string HintText { get; set; }

        [Column]
        public string AnimationName { get; set; }

        [Column]
        public bool AspectLocked { get; set; }

        [Column]
        public string FontColour { get; set; }

        [Column]
        public string FontFamily { get; set; }

        [Column]
        public int? FontSize { get; set; }

        [Column]
        public string FontStyle { get; set; }

        [Column]
        public string FontWeight { get; set; }

        /// <summary>
        /// The special attributes of an animation node, as a JSON array of name and value.
        /// </summary>
        [Column]
        public string Attributes { get; set; }

        /// <summary>
        /// The time the node's configuration last changed, in whole seconds.
        /// </summary>
        [Column]
        public DateTime LastModified { get; set; }
    }
}
