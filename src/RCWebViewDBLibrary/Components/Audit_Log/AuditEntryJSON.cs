namespace RCWebViewDBLibrary.Components.Audit_Log
{
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// An audit log entry as the browser client and the legacy controls send it:
    /// {"systemId", "system", "user", "action", "mnemonic", "pointName", "details", "reason"};
    /// a missing key reads as 0 or null.
    /// </summary>
    public class AuditEntryJSON : IAuditEntryJSON
    {
        public AuditEntryJSON(JObject entry)
        {
            this.SystemId = (int?)entry["systemId"] ?? 0;
            this.SystemName = (string)entry["system"];
            this.User = (string)entry["user"];
            this.Action = (int?)entry["action"] ?? 0;
            this.Mnemonic = (string)entry["mnemonic"];
            this.PointName = (string)entry["pointName"];
            this.Details = (string)entry["details"];
            this.Reason = (string)entry["reason"];
        }

        public int SystemId { get; }

        public string SystemName { get; }

        public string User { get; }

        public int Action { get; }

        public string Mnemonic { get; }

        public string PointName { get; }

        public string Details { get; }

        public string Reason { get; }
    }
}
