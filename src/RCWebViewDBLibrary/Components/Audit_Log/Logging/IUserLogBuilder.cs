namespace RCWebViewDBLibrary.Components.Audit_Log.Logging
{
    /// <summary>
    /// Builds the audit log entries of changes of user accounts.
    /// </summary>
    public interface IUserLogBuilder : IAuditLogBuilder
    {
        /// <summary>
        /// The user account was added.
        /// </summary>
        /// <param name="userId">
        /// The id of the account.
        /// </param>
        void Added(int userId);

        /// <summary>
        /// The user account was changed.
        /// </summary>
        /// <param name="userId">
        /// The id of the account.
        /// </param>
        void Updated(int userId);

        /// <summary>
        /// The user's login password was changed.
        /// </summary>
        /// <param name="userId">
        /// The id of the account.
        /// </param>
        /// <param name="siteId">
        /// The account's site; null for the Admin site.
        /// </param>
        void PasswordUpdated(int userId, int? siteId);

        /// <summary>
        /// The user's approval password was changed.
        /// </summary>
        /// <param name="userId">
        /// The id of the account.
        /// </param>
        /// <param name="siteId">
        /// The account's site; null for the Admin site.
        /// </param>
        void ApprovalPasswordUpdated(int userId, int? siteId);

        /// <summary>
        /// The user account was changed on a site.
        /// </summary>
        /// <param name="userId">
        /// The id of the account.
        /// </param>
        /// <param name="siteId">
        /// The site.
        /// </param>
        void Updated(int userId, int siteId);

        /// <summary>
        /// The permissions of the user account were changed on a site.
        /// </summary>
        /// <param name="userId">
        /// The id of the account.
        /// </param>
        /// <param name="siteId">
        /// The site.
        /// </param>
        void PermissionsUpdated(int userId, int siteId);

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
        void Deleted(int siteId, int userId, string userName);
    }
}
