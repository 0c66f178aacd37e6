/*
 * Immutable snapshot of a node's stored configuration, built only through Read. Read loads the
 * matching node rows, then in two more queries all their linked objects and click destinations,
 * grouped by node id. Row fields map one to one onto properties, and the font columns become a
 * single font object through Font, which the group attributes query also uses for a group's
 * default font. LastModified is left out of JSON serialization.
 */
namespace Torrinor.DataPersistence.NavigationGroups
{
    using System.Collections.Generic;
    using System.Linq;
    using Newtonsoft.Json;
    using RCWebViewDBLibrary.Database_Accessors;
    using RCWebViewDBLibrary.Models;
    using Torrinor.BusinessDomains.NavigationGroups.NodeConfiguration;

    /// <summary>
    /// The configuration of a node as its rows in the database hold it.
    /// </summary>
    public class StoredNodeConfiguration : INodeConfiguration
    {
        private StoredNodeConfiguration(NavigationGroupNode node, IEnumerable<IAssociatedObjectData> linkedObjects, IEnumerable<IAssociatedObjectData> clickDestinations)
        {
            this.NodeId = node.Id;
            this.PositioningLeft = node.PositioningLeft;
            this.PositioningTop = node.PositioningTop;
            this.Width = node.Width;
            this.Height = node.Height;
            this.DisplayIndex = node.DisplayIndex;
            this.DisplayText = node.DisplayText;
            this.HintText = node.HintText;
            this.AnimationName = node.AnimationName;
            this.AspectLocked = node.AspectLocked;
            this.NodeFont = StoredNodeConfiguration.Font(node.FontColour, node.FontFamily, node.FontSize, node.FontStyle, node.FontWeight);
            this.LinkedObjects = linkedObjects;
            this.ClickDestinations = clickDestinations;
            // A null column gives an empty dictionary; otherwise the column must hold a JSON
            // object whose values are strings.
            this.Attributes = node.Attributes == null ? new Dictionary<string, string>() : JsonConvert.DeserializeObject<Dictionary<string, string>>(node.Attributes);
            this.LastModified = node.LastModified;
        }

        public long NodeId { get; }

        public float PositioningLeft { get; }

        public float PositioningTop { get; }

        public float Width { get; }

        public float Height { get; }

        public int? DisplayIndex { get; }

        public string DisplayText { get; }

        public string HintText { get; }

        public string AnimationName { get; }

        public bool AspectLocked { get; }

        public INodeFont NodeFont { get; }

        public IEnumerable<IAssociatedObjectData> LinkedObjects { get; }

        public IEnumerable<IAssociatedObjectData> ClickDestinations { get; }

        public IDictionary<string, string> Attributes { get; }

        /// <summary>
        /// The time the configuration last changed.
        /// </summary>
        [JsonIgnore]
        public System.DateTime LastModified { get; }

        /// <summary>
        /// The configurations of the group's nodes of the type, or of the one node with the id.
        /// </summary>
        public static IList<StoredNodeConfiguration> Read(IDatabaseAccessor databaseAccessor, int groupId, byte nodeType, long? nodeId = null)
        {
            // With nodeId null, all of the group's nodes of the type are read; with an id, at most
            // that node, and only if it is on the group and of the type.
            NavigationGroupNode[] nodes = databaseAccessor.GetTable<NavigationGroupNode>()
                .Where(node => node.NavigationGroupId == groupId && node.NodeType == nodeType && (nodeId == null || node.Id == nodeId))
                .ToArray();
            long[] nodeIds = nodes.Select(node => node.Id).ToArray();
            // Rows are ordered by AssociationIndex before grouping, and a lookup keeps that order
            // within each key, so each node's list comes out sorted by index.
            ILookup<long, NavigationGroupAssociatedObject> linkedObjects = databaseAccessor.GetTable<NavigationGroupAssociatedObject>()
                .Where(row => nodeIds.Contains(row.NavigationGroupNodeId)).OrderBy(row => row.AssociationIndex).ToLookup(row => row.NavigationGroupNodeId);
            ILookup<long, NavigationGroupClickDestination> clickDestinations = databaseAccessor.GetTable<NavigationGroupClickDestination>()
                .Where(row => nodeIds.Contains(row.NavigationGroupNodeId)).OrderBy(row => row.AssociationIndex).ToLookup(row => row.NavigationGroupNodeId);
            // A node without associated rows gets empty lists, because a lookup yields an empty
            // sequence for a missing key; the lists are materialized here, so the configuration
            // holds no query on the accessor.
            return nodes.Select(node => new StoredNodeConfiguration(node, linkedObjects[node.Id].ToList(), clickDestinations[node.Id].ToList())).ToList();
        }

        /// <summary>
        /// The font with the stored values; null when none is stored.
        /// </summary>
        public static INodeFont Font(string colour, string fontFamily, int? size, string style, string weight)
        {
            // Any one stored value is enough to produce a font, and the missing values stay null:
            // if only size 12 is stored, the font has Size 12 and every other field null.
            if (colour == null && fontFamily == null && size == null && style == null && weight == null)
            {
                return null;
            }

            return new NodeFont { Colour = colour, FontFamily = fontFamily, Size = size, Style = style, Weight = weight };
        }
    }
}
