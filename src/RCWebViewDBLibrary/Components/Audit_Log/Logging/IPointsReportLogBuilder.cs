namespace RCWebViewDBLibrary.Components.Audit_Log.Logging
{
    /// <summary>
    /// Builds the audit log entries of points changed from a points report.
    /// </summary>
    public interface IPointsReportLogBuilder : IAuditLogBuilder
    {
        void PointModified(int systemId, string details, string pointMnemonic, string reason);
    }
}
