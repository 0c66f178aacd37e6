namespace RCWebViewDBLibrary.Components.Audit_Log.Logging
{
    using System.Linq;
    using RCWebViewDBLibrary.Components.AuditLogging;
    using RCWebViewDBLibrary.Database_Accessors;
    using RCWebViewDBLibrary.Models;

    /// <summary>
    /// Builds the audit log entries of changes of roles. The object of an entry is the role: its
    /// name, on its site.
    /// </summary>
    public class RoleLogBuilder : AuditLogBuilder, IRoleLogBuilder
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RoleLogBuilder"/> class.
        /// </summary>
        /// <param name="databaseAccessor">
        /// The accessor of the main database; the caller owns it.
        /// </param>
        public RoleLogBuilder(IDatabaseAccessor databaseAccessor)
            : base(databaseAccessor)
        {
        }

        public void Added(int roleId)
        {
            this.StartRoleEntry(ActionReference.RoleAdded, roleId).Message = "Role added";
        }

        public void Updated(int roleId)
        {
            this.StartRoleEntry(ActionReference.RoleUpdated, roleId).Message = "Role updated";
        }

        public void PermissionsUpdated(int roleId)
        {
            this.StartRoleEntry(ActionReference.RolePermissionsUpdated, roleId).Message = "Role permissions updated";
        }

        public void Deleted(int siteId, int roleId, string roleName)
        {
            LogEntry entry = this.StartEntry((int)ActionReference.RoleDeleted);
            entry.Mnemonic = roleName ?? string.Empty;
            entry.PointName = roleName ?? string.Empty;
            entry.SiteId = siteId;
            entry.Message = "Role deleted";
        }

        private LogEntry StartRoleEntry(ActionReference action, int roleId)
        {
            var role = this.DatabaseAccessor.GetTable<Role>()
                .Where(row => row.Id == roleId)
                .Select(row => new { row.Name, row.SiteId })
                .FirstOrDefault();

            LogEntry entry = this.StartEntry((int)action);
            entry.Mnemonic = role?.Name ?? string.Empty;
            entry.PointName = role?.Name ?? string.Empty;
            entry.SiteId = role?.SiteId ?? 0;

            return entry;
        }
    }
}
