/*
 * Holds the position, size and animation details of one navigation group node for JSON
 * serialization. It is filled either by a deserializer through the empty constructor or from
 * another IAnimationNodeRendering through the copy constructor.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Torrinor.BusinessDomains.NavigationGroups.Rendering
{
    public class AnimationNodeRendering : IAnimationNodeRendering, INodeRendering
    {

        public AnimationNodeRendering() { }
        
        /// <summary>
        /// Copies each interface value. ClickDestinationsMap and a non-null GelData keep referring
        /// to the source's collections, so changes to those collections show through both objects.
        /// </summary>
        public AnimationNodeRendering(IAnimationNodeRendering nodeData)
        {
            AnimationLastModifiedTicks = nodeData.AnimationLastModifiedTicks;
            AnimationName = nodeData.AnimationName;
            AspectLocked = nodeData.AspectLocked; 
            ClickDestinationsMap = nodeData.ClickDestinationsMap;
            DisplayIndex = nodeData.DisplayIndex;
            // A null GelData becomes an empty list, so serialization writes an empty array. A
            // non-null value that is not an ICollection makes the cast throw InvalidCastException.
            GelData = (ICollection<IDictionary<string, object>>) nodeData.GelData ?? new List<IDictionary<string, object>>();
            Height = nodeData.Height;
            NodeId = nodeData.NodeId;
            PositioningLeft = nodeData.PositioningLeft;
            PositioningTop = nodeData.PositioningTop;
            Width = nodeData.Width;
        }

        /// <summary>
        /// The JSON keys come from these attributes, not from the property names. This key drops
        /// the Ticks suffix, and the map's key below is singular.
        /// </summary>
        [JsonProperty("animationLastModified")]
        public long AnimationLastModifiedTicks { get; set; }

        [JsonProperty("animationName")]
        public string AnimationName { get; set; }

        [JsonProperty("aspectLocked")]
        public bool AspectLocked { get; set; }
        
        [JsonProperty("clickDestinationMap")]
        public IDictionary<int, IActionLink> ClickDestinationsMap { get; set; }

        [JsonProperty("displayIndex")]
        public int? DisplayIndex { get; set; }

        [JsonProperty("gelData")]
        public ICollection<IDictionary<string, object>> GelData { get; set; }

        [JsonProperty("height")]
        public float Height { get; set; }

        [JsonProperty("nodeId")]
        public long NodeId { get; set; }

        [JsonProperty("positioningLeft")]
        public float PositioningLeft { get; set; }

        [JsonProperty("positioningTop")]
        public float PositioningTop { get; set; }

        [JsonProperty("width")]
        public float Width { get; set; }
    }
}
