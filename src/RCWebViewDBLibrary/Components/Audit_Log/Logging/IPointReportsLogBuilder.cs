namespace RCWebViewDBLibrary.Components.Audit_Log.Logging
{
    /// <summary>
    /// Builds the audit log entries of the points reports of a system.
    /// </summary>
    public interface IPointReportsLogBuilder : IAuditLogBuilder
    {
        void ReportAdded(int systemId, string reportMnemonic, string reportDescriptor);

        void ReportUpdated(int systemId, string reportMnemonic, string reportDescriptor);

        void ReportDeleted(int systemId, string reportMnemonic, string reportDescriptor);
    }
}
