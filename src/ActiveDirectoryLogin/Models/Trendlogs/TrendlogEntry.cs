/*
 * Holds the JSON shape of one trendlog, filled either from a BACnetSTL or from a BACnetMTL. Both
 * constructors copy the mnemonic, name, enable state, log type, interval, length and description.
 * They differ only in how they fill increment and the half-float flag. Advanced settings, the
 * archived flag, instance, first and last samples and points are left for the caller to set.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RCWebviewServiceLib;

namespace ActiveDirectoryLogin.Models.Trendlogs {
   /// <summary>
   /// With opt-in serialization, only properties carrying JsonProperty are read or written, under
   /// the names given there.
   /// </summary>
   [JsonObject( MemberSerialization.OptIn )]
   public class TrendlogEntry {
      /// <summary>
      /// Leaves every property at its default, which lets JSON deserialization create entries.
      /// </summary>
      public TrendlogEntry() { }

      public TrendlogEntry( BACnetSTL trendlog ) {
         this.Mnemonic = trendlog.Mne;
         this.Name = trendlog.Name;
         this.Enabled = trendlog.Enable;
         // Rounded to two decimal places, so 0.12567 becomes 0.13.
         this.Increment = System.Math.Round( trendlog.Increment, 2 );
         this.LogType = trendlog.LogType;
         this.Interval = trendlog.Interval;
         this.Length = trendlog.Length;
         this.Description = trendlog.Description;
         // No half-float value is read from this source, so the flag is false.
         this.UseHalfFloat = false;
      }

      public TrendlogEntry( BACnetMTL trendlog ) {
         this.Mnemonic = trendlog.Mne;
         this.Name = trendlog.Name;
         this.Enabled = trendlog.Enable;
         this.Increment = 0.00d; // BACnetMTLs don't have an increment property. Mismatch between beacn infrastructure and RCWebView legacy, so we have to zero this out.
         this.LogType = trendlog.LogType;
         this.Interval = trendlog.Interval;
         this.Length = trendlog.Length;
         this.Description = trendlog.Description;
         // This is the only constructor that takes the half-float flag from its source.
         this.UseHalfFloat = trendlog.HalfFloat;
      }

      [JsonProperty( "advanced" )]
      public AdvancedTrendlogProperties Advanced { get; set; }

      [JsonProperty( "archived" )]
      public bool Archived { get; set; }

      [JsonProperty( "description" )]
      public string Description { get; set; }

      [JsonProperty( "enable" )]
      public bool Enabled { get; set; }

      [JsonProperty( "firstSample" )]
      public JObject FirstSample { get; set; }

      [JsonProperty( "increment" )]
      public double Increment { get; set; }

      [JsonProperty( "instance" )]
      public int Instance { get; set; }

      [JsonProperty( "interval" )]
      public string Interval { get; set; }

      [JsonProperty( "lastSample" )]
      public JObject LastSample { get; set; }

      [JsonProperty( "length" )]
      public uint Length { get; set; }

      [JsonProperty( "logtype" )]
      public int LogType { get; set; }

      [JsonProperty( "mne" )]
      public string Mnemonic { get; set; }

      [JsonProperty( "name" )]
      public string Name { get; set; }

      [JsonProperty( "points" )]
      public TrendlogPoint[] Points { get; set; }

      [JsonProperty( "useHalfFloat" )]
      public bool UseHalfFloat { get; set; }
   }
}
