namespace RCWebViewDBLibrary.Components.Audit_Log.Logging
{
    using RCWebViewDBLibrary.Components.AuditLogging;
    using RCWebViewDBLibrary.Database_Accessors;
    using RCWebViewDBLibrary.Models;

    /// <summary>
    /// Builds the audit log entries of points changed from a points report: the point, what it
    /// was changed to, and the reason.
    /// </summary>
    public class PointsReportLogBuilder : AuditLogBuilder, IPointsReportLogBuilder
    {
        public PointsReportLogBuilder(IDatabaseAccessor databaseAccessor)
            : base(databaseAccessor)
        {
        }

        public void PointModified(int systemId, string details, string pointMnemonic, string reason)
        {
            LogEntry entry = this.StartSystemObjectEntry((int)ActionReference.PointsReportPointChanged, systemId, null, pointMnemonic, new DescriptorsAccess(systemId).GetDescriptor(pointMnemonic));
            entry.Message = details;
            entry.Reason = reason;
        }
    }
}
