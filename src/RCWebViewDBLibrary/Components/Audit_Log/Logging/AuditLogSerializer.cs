namespace RCWebViewDBLibrary.Components.Audit_Log.Logging
{
    using System.Globalization;
    using Newtonsoft.Json;
    using RCWebViewDBLibrary.Models;

    /// <summary>
    /// The text of an audit log event that is signed and verified: every stored field of the
    /// event, its users, object, system and details, as one line of JSON in a fixed order. The
    /// time is written to the second, in UTC as stored.
    /// </summary>
    public class AuditLogSerializer
    {
        public AuditLogSerializer(AuditLogEvent logEvent)
        {
            AuditLogMnemonic mnemonic = logEvent.AuditLogMnemonic;
            AuditLogDetail details = logEvent.AuditLogDetail;
            this.SerializedLog = JsonConvert.SerializeObject(new
            {
                logEvent.Id,
                TimeStamp = logEvent.TimeStamp.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture),
                logEvent.IPAddress,
                User = logEvent.AuditLogUser?.UserName,
                ApprovalUser = logEvent.AuditLogApprovalUser?.UserName,
                logEvent.Reason,
                logEvent.ActionReference,
                mnemonic?.SiteId,
                mnemonic?.SystemId,
                mnemonic?.AuditLogSystem?.SystemName,
                mnemonic?.Mnemonic,
                mnemonic?.Name,
                mnemonic?.Panel,
                mnemonic?.Type,
                details?.DefinedReference,
                details?.Message
            });
        }

        public string SerializedLog { get; }
    }
}
