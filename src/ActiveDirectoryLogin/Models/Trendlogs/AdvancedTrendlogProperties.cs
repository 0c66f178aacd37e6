/*
 * Holds the JSON shape of a trendlog's advanced settings; opt-in serialization reads and writes
 * only the four attributed properties, and start and end stay raw JSON objects.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ActiveDirectoryLogin.Models.Trendlogs {
   [JsonObject( MemberSerialization.OptIn )]
   public class AdvancedTrendlogProperties {
      [JsonProperty( "clearLogData" )]
      public bool ClearLogData { get; set; }

      [JsonProperty( "end" )]
      public JObject End { get; set; }

      [JsonProperty( "start" )]
      public JObject Start { get; set; }

      [JsonProperty( "stopWhenFull" )]
      public bool StopWhenFull { get; set; }
   }
}
