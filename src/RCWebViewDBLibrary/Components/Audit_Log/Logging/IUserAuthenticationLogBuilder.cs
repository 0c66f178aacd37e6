namespace RCWebViewDBLibrary.Components.Audit_Log.Logging
{
    /// <summary>
    /// Builds the audit log entries of users logging in and out.
    /// </summary>
    public interface IUserAuthenticationLogBuilder : IAuditLogBuilder
    {
        /// <summary>
        /// The user logged in to the site.
        /// </summary>
        /// <param name="siteName">
        /// The path of the site logged in to.
        /// </param>
        /// <param name="userId">
        /// The id of the user's account.
        /// </param>
        /// <param name="userName">
        /// The user's login name.
        /// </param>
        void UserLoggedIn(string siteName, int userId, string userName);

        /// <summary>
        /// The user logged out of the site.
        /// </summary>
        /// <param name="siteName">
        /// The path of the site logged out of.
        /// </param>
        /// <param name="userId">
        /// The id of the user's account.
        /// </param>
        /// <param name="userName">
        /// The user's login name.
        /// </param>
        void UserLoggedOut(string siteName, int userId, string userName);
    }
}
