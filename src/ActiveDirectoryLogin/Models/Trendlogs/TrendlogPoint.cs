/*
 * Holds the JSON shape of one point within a trendlog, serialized as just mne and name.
 */
using Newtonsoft.Json;

namespace ActiveDirectoryLogin.Models.Trendlogs {
   [JsonObject(MemberSerialization.OptIn)]
   public class TrendlogPoint {
      [JsonProperty( "mne" )]
      public string Mnemonic { get; set; }

      [JsonProperty( "name" )]
      public string Name { get; set; }
   }
}
