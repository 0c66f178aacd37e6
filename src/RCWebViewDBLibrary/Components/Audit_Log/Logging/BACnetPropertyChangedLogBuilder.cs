namespace RCWebViewDBLibrary.Components.Audit_Log.Logging
{
    using RCWebViewDBLibrary.Components.AuditLogging;
    using RCWebViewDBLibrary.Database_Accessors;

    /// <summary>
    /// Builds the audit log entries of writes of BACnet properties: the details name the property
    /// and the value written, as free text.
    /// </summary>
    public class BACnetPropertyChangedLogBuilder : AuditLogBuilder, IBACnetPropertyChangedLogBuilder
    {
        public BACnetPropertyChangedLogBuilder(IDatabaseAccessor databaseAccessor)
            : base(databaseAccessor)
        {
        }

        public void CreateAuditLog(int systemId, BACnetPropertyEntryJSON entry)
        {
            this.StartSystemObjectEntry((int)ActionReference.BACnetPropertyChanged, systemId, null, entry.Mnemonic, entry.PointName)
                .Message = entry.Property + " = " + entry.Value;
        }
    }
}
