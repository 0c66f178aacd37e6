namespace RCWebViewDBLibrary.Components.Audit_Log.Logging
{
    /// <summary>
    /// Builds the audit log entries of changes of roles.
    /// </summary>
    public interface IRoleLogBuilder : IAuditLogBuilder
    {
        /// <summary>
        /// The role was added.
        /// </summary>
        void Added(int roleId);

        /// <summary>
        /// The role was changed.
        /// </summary>
        void Updated(int roleId);

        /// <summary>
        /// The permissions of the role were changed.
        /// </summary>
        void PermissionsUpdated(int roleId);

        /// <summary>
        /// The role was deleted.
        /// </summary>
        void Deleted(int siteId, int roleId, string roleName);
    }
}
