namespace RCWebViewDBLibrary.Components.Audit_Log.Logging
{
    /// <summary>
    /// Builds the audit log entries of changes of the trendlogs of a system's devices.
    /// </summary>
    public interface ITrendLogLogBuilder : IAuditLogBuilder
    {
        void TrendLogAdded(int systemId, string mnemonic, string name, string reason);

        void TrendLogUpdated(int systemId, string mnemonic, string name, string reason);

        void TrendLogDeleted(int systemId, string mnemonic, string reason);
    }
}
