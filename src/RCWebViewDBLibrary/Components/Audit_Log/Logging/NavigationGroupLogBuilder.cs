namespace RCWebViewDBLibrary.Components.Audit_Log.Logging
{
    using System.Collections.Generic;
    using System.Linq;
    using RCWebViewDBLibrary.Components.AuditLogging;
    using RCWebViewDBLibrary.Database_Accessors;
    using RCWebViewDBLibrary.Models;

    /// <summary>
    /// Builds the audit log entries of changes of navigation groups. The object of an entry is
    /// the group ("NavigationGroup" and its id) on its site.
    /// </summary>
    public class NavigationGroupLogBuilder : AuditLogBuilder, INavigationGroupLogBuilder
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NavigationGroupLogBuilder"/> class.
        /// </summary>
        /// <param name="databaseAccessor">
        /// The accessor of the main database; the caller owns it.
        /// </param>
        public NavigationGroupLogBuilder(IDatabaseAccessor databaseAccessor)
            : base(databaseAccessor)
        {
        }

        public void NodesAdded(int groupId, IEnumerable<long> nodeIds)
        {
            this.StartGroupEntry(ActionReference.NavigationGroupNodesAdded, groupId).Message = "Nodes added: " + string.Join(", ", nodeIds);
        }

        public void NodesUpdated(int groupId, IEnumerable<long> nodeIds)
        {
            this.StartGroupEntry(ActionReference.NavigationGroupNodesUpdated, groupId).Message = "Nodes updated: " + string.Join(", ", nodeIds);
        }

        public void NodesDeleted(int groupId, IEnumerable<long> nodeIds)
        {
            this.StartGroupEntry(ActionReference.NavigationGroupNodesDeleted, groupId).Message = "Nodes deleted: " + string.Join(", ", nodeIds);
        }

        private LogEntry StartGroupEntry(ActionReference action, int groupId)
        {
            var group = this.DatabaseAccessor.GetTable<NavigationGroup>()
                .Where(navigationGroup => navigationGroup.Id == groupId)
                .Select(navigationGroup => new { navigationGroup.Name, navigationGroup.SiteId })
                .FirstOrDefault();
            LogEntry entry = this.StartEntry((int)action);
            entry.Mnemonic = "NavigationGroup" + groupId;
            entry.PointName = group?.Name ?? string.Empty;
            entry.SiteId = group?.SiteId ?? 0;
            return entry;
        }
    }
}
