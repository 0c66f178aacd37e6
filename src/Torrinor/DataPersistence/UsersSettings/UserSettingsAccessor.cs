namespace Torrinor.DataPersistence.UsersSettings
{
    using RCWebViewDBLibrary.Models;
    using Torrinor.BusinessDomains.UserSettings;
    using Torrinor.BusinessDomains.Users;
    using Torrinor.DataPersistence.Users.Roles;

    /// <summary>
    /// Reads who users are and their session settings from the main database.
    /// </summary>
    public class UserSettingsAccessor : IUserSettingsAccessor
    {
        private const string PublicUserName = "public";

        private readonly UserRolesContext userRolesContext;

        /// <summary>
        /// Initializes a new instance of the <see cref="UserSettingsAccessor"/> class.
        /// </summary>
        /// <param name="userRolesContext">
        /// Reads the users and their roles.
        /// </param>
        public UserSettingsAccessor(UserRolesContext userRolesContext)
        {
            this.userRolesContext = userRolesContext;
        }

        /// <summary>
        /// The identity of the user with the login name on the site, or null.
        /// </summary>
        /// <param name="userName">
        /// The login name.
        /// </param>
        /// <param name="siteId">
        /// The site id; 0 for the Admin site.
        /// </param>
        /// <returns>
        /// The identity or null.
        /// </returns>
        public IUserIdentity GetUserIdentity(string userName, int siteId)
        {
            return this.GetUserIdentity(userName, siteId, null);
        }

        /// <summary>
        /// The identity of the account with the login name on the site, signed in by the person
        /// named, or null.
        /// </summary>
        /// <param name="userName">
        /// The login name of the account.
        /// </param>
        /// <param name="siteId">
        /// The site id; 0 for the Admin site.
        /// </param>
        /// <param name="displayName">
        /// The name of the person who signed in; null when it is the account itself.
        /// </param>
        /// <returns>
        /// The identity or null.
        /// </returns>
        public IUserIdentity GetUserIdentity(string userName, int siteId, string displayName)
        {
            Users user = this.userRolesContext.GetUser(userName, siteId);

            if (user == null)
            {
                return null;
            }

            return new UserIdentity(user.Id, user.UserID, displayName, new SiteIdentity(user.SiteId ?? 0));
        }

        /// <summary>
        /// The identity of the site's public user (the user named "public"), or null.
        /// </summary>
        /// <param name="siteId">
        /// The site id.
        /// </param>
        /// <returns>
        /// The identity or null.
        /// </returns>
        public IUserIdentity GetPublicUsersIdentity(int siteId)
        {
            return this.GetUserIdentity(UserSettingsAccessor.PublicUserName, siteId);
        }

        /// <summary>
        /// The minutes of inactivity after which the user is logged off: the longest time its
        /// roles give, or null when none gives one.
        /// </summary>
        /// <param name="userId">
        /// The id of the user's row.
        /// </param>
        /// <returns>
        /// The minutes or null.
        /// </returns>
        public int? GetLogOutTime(int userId)
        {
            return this.userRolesContext.GetAutoLogoffTime(userId);
        }
    }
}
