namespace RCWebViewDBLibrary.Components.Audit_Log.Logging
{
    using RCWebViewDBLibrary.Components.AuditLogging;
    using RCWebViewDBLibrary.Database_Accessors;

    /// <summary>
    /// Builds the audit log entries of changes of programs: the object is the program of the
    /// system, with its name, and the reason given for the change; a failed send tells its error.
    /// </summary>
    public class CBASLogBuilder : AuditLogBuilder, ICBASLogBuilder
    {
        public CBASLogBuilder(IDatabaseAccessor databaseAccessor)
            : base(databaseAccessor)
        {
        }

        public void ProgramAdded(int systemId, string mnemonic, string descriptor, string reason)
        {
            this.StartSystemObjectEntry((int)ActionReference.ProgramAdded, systemId, null, mnemonic, descriptor).Reason = reason;
        }

        public void ProgramUpdated(int systemId, string mnemonic, string descriptor, string reason)
        {
            this.StartSystemObjectEntry((int)ActionReference.ProgramUpdated, systemId, null, mnemonic, descriptor).Reason = reason;
        }

        public void ProgramDeleted(int systemId, string mnemonic, string descriptor, string reason)
        {
            this.StartSystemObjectEntry((int)ActionReference.ProgramDeleted, systemId, null, mnemonic, descriptor).Reason = reason;
        }

        public void SendMultipleSuccessful(int systemId, string mnemonic, string reason)
        {
            this.StartSystemObjectEntry((int)ActionReference.ProgramSentToDevice, systemId, null, mnemonic, null).Reason = reason;
        }

        public void SendMultipleFailed(int systemId, string mnemonic, string error, string reason)
        {
            LogEntry entry = this.StartSystemObjectEntry((int)ActionReference.ProgramSendToDeviceFailed, systemId, null, mnemonic, null);
            entry.Reason = reason;
            entry.Message = error;
        }
    }
}
