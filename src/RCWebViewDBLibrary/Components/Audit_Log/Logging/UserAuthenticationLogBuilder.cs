namespace RCWebViewDBLibrary.Components.Audit_Log.Logging
{
    using System.Linq;
    using RCWebViewDBLibrary.Components.AuditLogging;
    using RCWebViewDBLibrary.Database_Accessors;
    using RCWebViewDBLibrary.Models;

    /// <summary>
    /// Builds the audit log entries of users logging in and out. The object of an entry is the
    /// user (name and site of the account); the details name the site path.
    /// </summary>
    public class UserAuthenticationLogBuilder : AuditLogBuilder, IUserAuthenticationLogBuilder
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UserAuthenticationLogBuilder"/> class.
        /// </summary>
        /// <param name="databaseAccessor">
        /// The accessor of the main database; the caller owns it.
        /// </param>
        public UserAuthenticationLogBuilder(IDatabaseAccessor databaseAccessor)
            : base(databaseAccessor)
        {
        }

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
        public void UserLoggedIn(string siteName, int userId, string userName)
        {
            this.StartUserEntry(ActionReference.UserLoggedIn, userId, userName).Message = "Logged in to " + siteName;
        }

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
        public void UserLoggedOut(string siteName, int userId, string userName)
        {
            this.StartUserEntry(ActionReference.UserLoggedOut, userId, userName).Message = "Logged out of " + siteName;
        }

        private LogEntry StartUserEntry(ActionReference action, int userId, string userName)
        {
            LogEntry entry = this.StartEntry((int)action);
            entry.Mnemonic = userName ?? string.Empty;
            entry.PointName = userName ?? string.Empty;
            entry.SiteId = this.DatabaseAccessor.GetTable<Users>()
                .Where(user => user.Id == userId)
                .Select(user => user.SiteId)
                .FirstOrDefault() ?? 0;

            return entry;
        }
    }
}
