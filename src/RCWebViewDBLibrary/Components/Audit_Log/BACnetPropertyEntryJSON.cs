namespace RCWebViewDBLibrary.Components.Audit_Log
{
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// A write of a BACnet object's property as the browser client reports it:
    /// {"systemId", "mnemonic", "pointName", "property", "value"}; a missing key reads as 0 or null.
    /// </summary>
    public class BACnetPropertyEntryJSON
    {
        public BACnetPropertyEntryJSON(JObject entry)
        {
            this.SystemId = (int?)entry["systemId"] ?? 0;
            this.Mnemonic = (string)entry["mnemonic"];
            this.PointName = (string)entry["pointName"];
            this.Property = (string)entry["property"];
            this.Value = (string)entry["value"];
        }

        /// <summary>
        /// The object's system; 0 or less when the client names none.
        /// </summary>
        public int SystemId { get; }

        public string Mnemonic { get; }

        public string PointName { get; }

        /// <summary>
        /// The name of the property written.
        /// </summary>
        public string Property { get; }

        /// <summary>
        /// The value written, as text.
        /// </summary>
        public string Value { get; }
    }
}
