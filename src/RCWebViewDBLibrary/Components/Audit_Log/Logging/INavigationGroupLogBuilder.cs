namespace RCWebViewDBLibrary.Components.Audit_Log.Logging
{
    using System.Collections.Generic;

    /// <summary>
    /// Builds the audit log entries of changes of navigation groups.
    /// </summary>
    public interface INavigationGroupLogBuilder : IAuditLogBuilder
    {
        void NodesAdded(int groupId, IEnumerable<long> nodeIds);

        void NodesUpdated(int groupId, IEnumerable<long> nodeIds);

        void NodesDeleted(int groupId, IEnumerable<long> nodeIds);

        void Added(int groupId);

        void Updated(int groupId);

        /// <summary>
        /// The group was deleted; its row is gone, so its site and name are given.
        /// </summary>
        void Deleted(int siteId, int groupId, string groupName);
    }
}
