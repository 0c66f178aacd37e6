namespace RCWebViewDBLibrary.Components.Audit_Log.Logging
{
    /// <summary>
    /// Builds the audit log entries of changes of the programs (CBAS) of a system's devices.
    /// </summary>
    public interface ICBASLogBuilder : IAuditLogBuilder
    {
        void ProgramAdded(int systemId, string mnemonic, string descriptor, string reason);

        void ProgramUpdated(int systemId, string mnemonic, string descriptor, string reason);

        void ProgramDeleted(int systemId, string mnemonic, string descriptor, string reason);

        void SendMultipleSuccessful(int systemId, string mnemonic, string reason);

        void SendMultipleFailed(int systemId, string mnemonic, string error, string reason);
    }
}
