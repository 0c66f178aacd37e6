namespace RCWebViewDBLibrary.Components.Audit_Log
{
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// A change of a point as the browser client reports it:
    /// {"systemId", "mnemonic", "pointName", "change", "value"}, where change is the
    /// DetailsReference of the change and value fills its template (a value, a state name, or for
    /// POINT_RELINQUISHED the mask of the priorities relinquished); a missing key reads as 0 or
    /// null.
    /// </summary>
    public class PointChangedEntryJSON
    {
        public PointChangedEntryJSON(JObject entry)
        {
            this.SystemId = (int?)entry["systemId"] ?? 0;
            this.Mnemonic = (string)entry["mnemonic"];
            this.PointName = (string)entry["pointName"];
            this.Change = (int?)entry["change"] ?? 0;
            this.Value = (string)entry["value"];
        }

        /// <summary>
        /// The point's system; 0 or less when the client names none.
        /// </summary>
        public int SystemId { get; }

        public string Mnemonic { get; }

        public string PointName { get; }

        public int Change { get; }

        public string Value { get; }
    }
}
