namespace RCWebViewDBLibrary.Components.Audit_Log.Logging
{
    using RCWebViewDBLibrary.Database_Accessors;

    /// <summary>
    /// Builds the audit log entries that clients send: the action, object, details and reason are
    /// the client's; the details are free text.
    /// </summary>
    public class AuditEntryLogBuilder : AuditLogBuilder, IAuditEntryLogBuilder
    {
        public AuditEntryLogBuilder(IDatabaseAccessor databaseAccessor)
            : base(databaseAccessor)
        {
        }

        public void CreateAuditLog(int systemId, IAuditEntryJSON entry)
        {
            LogEntry logEntry = this.StartSystemObjectEntry(entry.Action, systemId, entry.SystemName, entry.Mnemonic, entry.PointName);
            logEntry.Message = entry.Details;
            logEntry.Reason = entry.Reason;
        }
    }
}
