namespace RCWebViewDBLibrary.Components.Audit_Log.Logging
{
    using System.Collections.Generic;
    using RCWebViewDBLibrary.Components.AuditLogging;
    using RCWebViewDBLibrary.Database_Accessors;
    using RCWebViewDBLibrary.Database_Accessors.Audit_Logging;

    /// <summary>
    /// Builds the audit log entries of changes of navigation groups. The object of an entry is
    /// the group ("NavigationGroup" and its id) on its site.
    /// </summary>
    public class NavigationGroupLogBuilder : AuditLogBuilder, INavigationGroupLogBuilder
    {
        private readonly IWebviewObjectAccessor groupAccessor;

        /// <summary>
        /// Initializes a new instance of the <see cref="NavigationGroupLogBuilder"/> class.
        /// </summary>
        /// <param name="databaseAccessor">
        /// The accessor of the main database; the caller owns it.
        /// </param>
        public NavigationGroupLogBuilder(IDatabaseAccessor databaseAccessor)
            : this(databaseAccessor, new NavigationGroupAccessor(databaseAccessor))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NavigationGroupLogBuilder"/> class.
        /// </summary>
        /// <param name="databaseAccessor">
        /// The accessor of the main database; the caller owns it.
        /// </param>
        /// <param name="groupAccessor">
        /// Names the groups.
        /// </param>
        public NavigationGroupLogBuilder(IDatabaseAccessor databaseAccessor, IWebviewObjectAccessor groupAccessor)
            : base(databaseAccessor)
        {
            this.groupAccessor = groupAccessor;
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

        public void Added(int groupId)
        {
            this.StartGroupEntry(ActionReference.NavigationGroupAdded, groupId).Message = "Navigation group added";
        }

        public void Updated(int groupId)
        {
            this.StartGroupEntry(ActionReference.NavigationGroupUpdated, groupId).Message = "Navigation group updated";
        }

        public void Deleted(int siteId, int groupId, string groupName)
        {
            LogEntry entry = this.StartEntry((int)ActionReference.NavigationGroupDeleted);
            entry.Mnemonic = "NavigationGroup" + groupId;
            entry.PointName = groupName ?? string.Empty;
            entry.SiteId = siteId;
            entry.Message = "Navigation group deleted";
        }

        private LogEntry StartGroupEntry(ActionReference action, int groupId)
        {
            LogEntry entry = this.StartEntry((int)action);
            entry.Mnemonic = "NavigationGroup" + groupId;
            this.groupAccessor.NameObject(entry, groupId);
            return entry;
        }
    }
}
