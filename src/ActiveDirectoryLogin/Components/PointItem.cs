/*
 * JSON model for a point value. Opt-in serialization means only the members marked with
 * JsonProperty are read or written, each under its camelCase name.
 */
using Newtonsoft.Json;

namespace ActiveDirectoryLogin.Components
{
    [JsonObject(MemberSerialization.OptIn)]
    public class PointItem
    {
        [JsonProperty("sourceMnemonic")]
        public string SourceMnemonic { get; set; }

        [JsonProperty("mnemonic")]
        public string Mnemonic { get; set; }

        [JsonProperty("value")]
        public string Value { get; set; }

        [JsonProperty("timedOverride")]
        public int? TimedOverride { get; set; }

        /// <summary>
        /// This is a byte rather than a bool, so "manual" is carried as a JSON number.
        /// </summary>
        [JsonProperty("manual")]
        public byte InManual { get; set; }

        /// <summary>
        /// Nullable members are written as null when unset.
        /// </summary>
        [JsonProperty("changeMask")]
        public int? ChangeMask { get; set; }

        [JsonProperty("priority")]
        public int? Priority { get; set; }
    }
}
