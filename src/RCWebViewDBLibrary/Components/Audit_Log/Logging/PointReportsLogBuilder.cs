/*
 * Records the adding, changing and deleting of a system's points reports. Each method picks one
 * ActionReference and passes the report mnemonic and descriptor to the base's
 * StartSystemObjectEntry, setting nothing else on the returned entry.
 */
namespace RCWebViewDBLibrary.Components.Audit_Log.Logging
{
    using RCWebViewDBLibrary.Components.AuditLogging;
    using RCWebViewDBLibrary.Database_Accessors;

    /// <summary>
    /// Builds the audit log entries of the points reports of a system: the report's mnemonic and
    /// name.
    /// </summary>
    public class PointReportsLogBuilder : AuditLogBuilder, IPointReportsLogBuilder
    {
        public PointReportsLogBuilder(IDatabaseAccessor databaseAccessor)
            : base(databaseAccessor)
        {
        }

        public void ReportAdded(int systemId, string reportMnemonic, string reportDescriptor)
        {
            // The argument order matches PointChangedLogBuilder: the mnemonic, then the display
            // name.
            this.StartSystemObjectEntry((int)ActionReference.PointsReportAdded, systemId, null, reportMnemonic, reportDescriptor);
        }

        public void ReportUpdated(int systemId, string reportMnemonic, string reportDescriptor)
        {
            this.StartSystemObjectEntry((int)ActionReference.PointsReportUpdated, systemId, null, reportMnemonic, reportDescriptor);
        }

        public void ReportDeleted(int systemId, string reportMnemonic, string reportDescriptor)
        {
            // Unlike NotificationClassDeleted, a deleted report still carries its descriptor, so
            // the caller supplies it.
            this.StartSystemObjectEntry((int)ActionReference.PointsReportDeleted, systemId, null, reportMnemonic, reportDescriptor);
        }
    }
}
