namespace RCWebViewDBLibrary.Components.Audit_Log.Logging
{
    using RCWebViewDBLibrary.Components.AuditLogging;
    using RCWebViewDBLibrary.Database_Accessors;

    /// <summary>
    /// Builds the audit log entries of changes of trendlogs: the object is the trendlog of the
    /// system, with its name, and the reason given for the change.
    /// </summary>
    public class TrendLogLogBuilder : AuditLogBuilder, ITrendLogLogBuilder
    {
        public TrendLogLogBuilder(IDatabaseAccessor databaseAccessor)
            : base(databaseAccessor)
        {
        }

        public void TrendLogAdded(int systemId, string mnemonic, string name, string reason)
        {
            this.StartSystemObjectEntry((int)ActionReference.TrendLogAdded, systemId, null, mnemonic, name).Reason = reason;
        }

        public void TrendLogUpdated(int systemId, string mnemonic, string name, string reason)
        {
            this.StartSystemObjectEntry((int)ActionReference.TrendLogUpdated, systemId, null, mnemonic, name).Reason = reason;
        }

        public void TrendLogDeleted(int systemId, string mnemonic, string reason)
        {
            this.StartSystemObjectEntry((int)ActionReference.TrendLogDeleted, systemId, null, mnemonic, null).Reason = reason;
        }
    }
}
