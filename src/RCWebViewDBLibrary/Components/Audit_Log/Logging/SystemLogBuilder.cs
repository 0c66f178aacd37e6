namespace RCWebViewDBLibrary.Components.Audit_Log.Logging
{
    using System.Linq;
    using RCWebViewDBLibrary.Components.AuditLogging;
    using RCWebViewDBLibrary.Database_Accessors;
    using RCWebViewDBLibrary.Models;

    /// <summary>
    /// Builds the audit log entries of changes of systems. The object of an entry is the system,
    /// on its site.
    /// </summary>
    public class SystemLogBuilder : AuditLogBuilder, ISystemLogBuilder
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SystemLogBuilder"/> class.
        /// </summary>
        /// <param name="databaseAccessor">
        /// The accessor of the main database; the caller owns it.
        /// </param>
        public SystemLogBuilder(IDatabaseAccessor databaseAccessor)
            : base(databaseAccessor)
        {
        }

        public void Added(int systemId)
        {
            this.StartSystemEntry(ActionReference.SystemAdded, systemId).Message = "System added";
        }

        public void Updated(int systemId)
        {
            this.StartSystemEntry(ActionReference.SystemUpdated, systemId).Message = "System updated";
        }

        public void Deleted(int siteId, int systemId, string systemName)
        {
            LogEntry entry = this.StartEntry((int)ActionReference.SystemDeleted);
            entry.SiteId = siteId;
            entry.SystemId = systemId;
            entry.SystemName = systemName;
            entry.Mnemonic = systemName ?? string.Empty;
            entry.PointName = systemName ?? string.Empty;
            entry.Message = "System deleted";
        }

        private LogEntry StartSystemEntry(ActionReference action, int systemId)
        {
            var system = this.DatabaseAccessor.GetTable<Systems>()
                .Where(row => row.Id == systemId)
                .Select(row => new { row.SystemName, row.SiteId })
                .FirstOrDefault();

            LogEntry entry = this.StartEntry((int)action);
            entry.SiteId = system?.SiteId ?? 0;
            entry.SystemId = systemId;
            entry.SystemName = system?.SystemName;
            entry.Mnemonic = system?.SystemName ?? string.Empty;
            entry.PointName = system?.SystemName ?? string.Empty;

            return entry;
        }
    }
}
