namespace Torrinor.BusinessDomains.UserSettings
{
    using Torrinor.BusinessDomains.Users;

    /// <summary>
    /// Reads who users are and their session settings.
    /// </summary>
    public interface IUserSettingsAccessor
    {
        /// <summary>
        /// The identity of the user with the login name on the site.
        /// </summary>
        /// <param name="userName">
        /// The login name.
        /// </param>
        /// <param name="siteId">
        /// The site id; 0 for the Admin site.
        /// </param>
        /// <returns>
        /// The identity, or null when there is no such user.
        /// </returns>
        IUserIdentity GetUserIdentity(string userName, int siteId);

        /// <summary>
        /// The identity of the account with the login name on the site, signed in by the person
        /// named (Active Directory group logins).
        /// </summary>
        /// <param name="userName">
        /// The login name of the account.
        /// </param>
        /// <param name="siteId">
        /// The site id; 0 for the Admin site.
        /// </param>
        /// <param name="displayName">
        /// The name of the person who signed in.
        /// </param>
        /// <returns>
        /// The identity, or null when there is no such user.
        /// </returns>
        IUserIdentity GetUserIdentity(string userName, int siteId, string displayName);

        /// <summary>
        /// The identity of the site's public user.
        /// </summary>
        /// <param name="siteId">
        /// The site id.
        /// </param>
        /// <returns>
        /// The identity, or null when the site has no public user.
        /// </returns>
        IUserIdentity GetPublicUsersIdentity(int siteId);

        /// <summary>
        /// The minutes of inactivity after which the user is logged off.
        /// </summary>
        /// <param name="userId">
        /// The id of the user's row.
        /// </param>
        /// <returns>
        /// The minutes, or null when none is set.
        /// </returns>
        int? GetLogOutTime(int userId);
    }
}
