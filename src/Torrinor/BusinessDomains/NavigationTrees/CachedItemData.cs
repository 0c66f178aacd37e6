namespace Torrinor.BusinessDomains.NavigationTrees
{
    using System.Collections.Generic;
    using Newtonsoft.Json;

    /// <summary>
    /// An item of a user's navigation tree as the viewer's links store reads it (identifier "id",
    /// label "name"), with the items under it in their order.
    /// </summary>
    public class CachedItemData
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string Icon { get; set; }

        public int? IconId { get; set; }

        /// <summary>
        /// The mnemonic of the system object the item stands for.
        /// </summary>
        public string Mnemonic { get; set; }

        public string PointType { get; set; }

        public int? SystemId { get; set; }

        /// <summary>
        /// The address the item leads to.
        /// </summary>
        public string Url { get; set; }

        /// <summary>
        /// The items under this one; none for a leaf.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public List<CachedItemData> Children { get; set; }
    }
}
