namespace ActiveDirectoryLogin.Models.Change_Approval
{
    using System.Linq;
    using RCWebViewDBLibrary.Components.User_Passwords;
    using RCWebViewDBLibrary.Database_Accessors;
    using RCWebViewDBLibrary.Database_Accessors.SiteSecurityOptions;
    using RCWebViewDBLibrary.Models;
    using Torrinor.BusinessDomains.Users;

    /// <summary>
    /// Provides the lockout that failed approval passwords of a user count towards.
    /// </summary>
    public static class LockoutHandlerProvider
    {
        /// <summary>
        /// The lockout of the user's account under the security options of the site the approval
        /// is given on. For a user that does not exist, a lockout that counts nothing.
        /// </summary>
        /// <param name="userInfoFactory">
        /// The user info factory of the request (the lockout needs only the user's row).
        /// </param>
        /// <param name="databaseAccessor">
        /// The accessor of the main database; the caller owns it.
        /// </param>
        /// <param name="siteId">
        /// The site the approval is given on (0 for the Admin site).
        /// </param>
        /// <param name="userId">
        /// The id of the user whose approval password is checked.
        /// </param>
        /// <returns>
        /// The lockout handler.
        /// </returns>
        public static ApprovalLockoutHandler GetLockoutHandler(IUserInfoFactory userInfoFactory, IDatabaseAccessor databaseAccessor, int siteId, int userId)
        {
            SecurityOption securityOptions = new SecurityOptionsAccessor(databaseAccessor, siteId).GetSecurityOptions();

            Users user = databaseAccessor.GetTable<Users>().FirstOrDefault(account => account.Id == userId);

            return new ApprovalLockoutHandler(
                user == null ? null : new UserLockout(databaseAccessor, user, securityOptions),
                securityOptions);
        }
    }
}
