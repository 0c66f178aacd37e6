/*
 * Gives the shape of the optional "context" object in the filter JSON. Only the three members
 * tagged with JsonProperty are read, under the keys deviceId, rcpPanel and system.
 */
using Newtonsoft.Json;

namespace ActiveDirectoryLogin.Components.AlarmHistoryFiltering
{
    [JsonObject(MemberSerialization.OptIn)]
    public class ContextParameters
    {
        [JsonProperty("deviceId")]
        internal int? BACnetDeviceId { get; set; }

        [JsonProperty("rcpPanel")]
        internal string RCPPanel { get; set; }

        [JsonProperty("system")]
        internal int System { get; set; }
    }
}
