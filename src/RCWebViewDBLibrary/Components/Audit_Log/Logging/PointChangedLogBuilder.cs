namespace RCWebViewDBLibrary.Components.Audit_Log.Logging
{
    using RCWebViewDBLibrary.Components.AuditLogging;
    using RCWebViewDBLibrary.Database_Accessors;

    /// <summary>
    /// Builds the audit log entries of changes of points: the details are the template of the
    /// change (a DetailsReference) filled with the value.
    /// </summary>
    public class PointChangedLogBuilder : AuditLogBuilder, IPointChangedLogBuilder
    {
        public PointChangedLogBuilder(IDatabaseAccessor databaseAccessor)
            : base(databaseAccessor)
        {
        }

        public void CreateAuditLog(int systemId, PointChangedEntryJSON entry)
        {
            LogEntry logEntry = this.StartSystemObjectEntry((int)ActionReference.PointChanged, systemId, null, entry.Mnemonic, entry.PointName);
            logEntry.DefinedReference = entry.Change;
            logEntry.Message = entry.Value;
        }
    }
}
