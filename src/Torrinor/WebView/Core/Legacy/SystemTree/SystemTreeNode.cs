namespace Torrinor.WebView.Core.Legacy.SystemTree
{
    using System.Collections.Generic;
    using Newtonsoft.Json;

    /// <summary>
    /// A node of the system tree: a system, or a device of a system.
    /// </summary>
    public class SystemTreeNode
    {
        /// <summary>
        /// Gets or sets the node's id: "system{id}" or "device{system}_{device}".
        /// </summary>
        [JsonProperty("id")]
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets the name shown.
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the kind of node: "system" or "device".
        /// </summary>
        [JsonProperty("type")]
        public string Type { get; set; }

        /// <summary>
        /// Gets or sets the id of the node's system.
        /// </summary>
        [JsonProperty("systemId")]
        public int SystemId { get; set; }

        /// <summary>
        /// Gets or sets the BACnet device number of a device node.
        /// </summary>
        [JsonProperty("device", NullValueHandling = NullValueHandling.Ignore)]
        public int? Device { get; set; }

        /// <summary>
        /// Gets the nodes below.
        /// </summary>
        [JsonProperty("children")]
        public List<SystemTreeNode> Children { get; } = new List<SystemTreeNode>();
    }
}
