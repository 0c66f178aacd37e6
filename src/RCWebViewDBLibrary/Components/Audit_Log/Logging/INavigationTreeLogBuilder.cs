namespace RCWebViewDBLibrary.Components.Audit_Log.Logging
{
    /// <summary>
    /// Builds the audit log entries of changes of navigation trees.
    /// </summary>
    public interface INavigationTreeLogBuilder : IAuditLogBuilder
    {
        /// <summary>
        /// The navigation tree was changed.
        /// </summary>
        /// <param name="navTreeId">
        /// The id of the tree.
        /// </param>
        void Updated(int navTreeId);

        /// <summary>
        /// The navigation tree was added.
        /// </summary>
        void Added(int navTreeId);

        /// <summary>
        /// The navigation tree was deleted; its row is gone, so its site and name are given.
        /// </summary>
        void Deleted(int siteId, int navTreeId, string navTreeName);
    }
}
