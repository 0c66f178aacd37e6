/*
 * Target type for deserializing the alarm history filter JSON. The array properties start empty,
 * so an absent key yields an empty array rather than null. Only members tagged with JsonProperty
 * are read.
 */
using Newtonsoft.Json;

namespace ActiveDirectoryLogin.Components.AlarmHistoryFiltering
{
    [JsonObject(MemberSerialization.OptIn)]
    internal class FilterParameters
    {
        [JsonProperty("dateType")]
        internal string DateType { get; set; }

        [JsonProperty("endDate")]
        internal string EndDate { get; set; }

        [JsonProperty("priority")]
        internal int[] Priority { get; set; } = new int[] { };

        [JsonProperty("sortExpression")]
        internal string SortExpression { get; set; }

        [JsonProperty("startDate")]
        internal string StartDate { get; set; }

        [JsonProperty("state")]
        internal string[] State { get; set; } = new string[] { };

        [JsonProperty("systems")]
        internal int[] Systems { get; set; } = new int[] { };

        /// <summary>
        /// The JSON key is "type", but it fills Category.
        /// </summary>
        [JsonProperty("type")]
        internal int[] Category { get; set; } = new int[] { };

        [JsonProperty("context")]
        internal ContextParameters ContextParmeters { get; set; }
    }
}
