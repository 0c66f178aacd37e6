namespace RCWebViewDBLibrary.Components.Audit_Log.Logging
{
    using System.Linq;
    using RCWebViewDBLibrary.Components.AuditLogging;
    using RCWebViewDBLibrary.Database_Accessors;
    using RCWebViewDBLibrary.Models;

    /// <summary>
    /// Builds the audit log entries of changes of user accounts. The object of an entry is the
    /// account: its login name, on its site (0 for the Admin site).
    /// </summary>
    public class UserLogBuilder : AuditLogBuilder, IUserLogBuilder
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UserLogBuilder"/> class.
        /// </summary>
        /// <param name="databaseAccessor">
        /// The accessor of the main database; the caller owns it.
        /// </param>
        public UserLogBuilder(IDatabaseAccessor databaseAccessor)
            : base(databaseAccessor)
        {
        }

        /// <summary>
        /// The user account was added.
        /// </summary>
        /// <param name="userId">
        /// The id of the account.
        /// </param>
        public void Added(int userId)
        {
            this.StartUserEntry(ActionReference.UserAdded, userId, null).Message = "User added";
        }

        /// <summary>
        /// The user account was changed.
        /// </summary>
        /// <param name="userId">
        /// The id of the account.
        /// </param>
        public void Updated(int userId)
        {
            this.StartUserEntry(ActionReference.UserUpdated, userId, null).Message = "User updated";
        }

        /// <summary>
        /// The user's login password was changed.
        /// </summary>
        /// <param name="userId">
        /// The id of the account.
        /// </param>
        /// <param name="siteId">
        /// The account's site; null for the Admin site.
        /// </param>
        public void PasswordUpdated(int userId, int? siteId)
        {
            this.StartUserEntry(ActionReference.UserPasswordUpdated, userId, siteId ?? 0).Message = "Login password updated";
        }

        /// <summary>
        /// The user's approval password was changed.
        /// </summary>
        /// <param name="userId">
        /// The id of the account.
        /// </param>
        /// <param name="siteId">
        /// The account's site; null for the Admin site.
        /// </param>
        public void ApprovalPasswordUpdated(int userId, int? siteId)
        {
            this.StartUserEntry(ActionReference.UserApprovalPasswordUpdated, userId, siteId ?? 0).Message = "Approval password updated";
        }

        /// <summary>
        /// The user account was changed on a site.
        /// </summary>
        /// <param name="userId">
        /// The id of the account.
        /// </param>
        /// <param name="siteId">
        /// The site.
        /// </param>
        public void Updated(int userId, int siteId)
        {
            this.StartUserEntry(ActionReference.UserUpdated, userId, siteId).Message = "User updated";
        }

        /// <summary>
        /// The permissions of the user account were changed on a site.
        /// </summary>
        /// <param name="userId">
        /// The id of the account.
        /// </param>
        /// <param name="siteId">
        /// The site.
        /// </param>
        public void PermissionsUpdated(int userId, int siteId)
        {
            this.StartUserEntry(ActionReference.UserPermissionsUpdated, userId, siteId).Message = "User permissions updated";
        }

        /// <summary>
        /// The user account was deleted.
        /// </summary>
        /// <param name="siteId">
        /// The account's site.
        /// </param>
        /// <param name="userId">
        /// The id the account had.
        /// </param>
        /// <param name="userName">
        /// The login name the account had.
        /// </param>
        public void Deleted(int siteId, int userId, string userName)
        {
            LogEntry entry = this.StartEntry((int)ActionReference.UserDeleted);
            entry.Mnemonic = userName ?? string.Empty;
            entry.PointName = userName ?? string.Empty;
            entry.SiteId = siteId;
            entry.Message = "User deleted";
        }

        /// <summary>
        /// Starts the entry of an action on the account; the site is the account's own when the
        /// caller gives none.
        /// </summary>
        private LogEntry StartUserEntry(ActionReference action, int userId, int? siteId)
        {
            var account = this.DatabaseAccessor.GetTable<Users>()
                .Where(user => user.Id == userId)
                .Select(user => new { user.UserID, user.SiteId })
                .FirstOrDefault();

            LogEntry entry = this.StartEntry((int)action);
            entry.Mnemonic = account?.UserID ?? string.Empty;
            entry.PointName = account?.UserID ?? string.Empty;
            entry.SiteId = siteId ?? account?.SiteId ?? 0;

            return entry;
        }
    }
}
