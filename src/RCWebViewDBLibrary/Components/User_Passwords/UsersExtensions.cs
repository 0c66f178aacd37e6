namespace RCWebViewDBLibrary.Components.User_Passwords
{
    using RCWebViewDBLibrary.Database_Accessors.SiteSecurityOptions;
    using RCWebViewDBLibrary.Models;

    /// <summary>
    /// Whether a user must change a password before going on after login.
    /// </summary>
    public static class UsersExtensions
    {
        private const int LocalUserType = 0;

        /// <summary>
        /// Whether the user must change the login password: the account is flagged
        /// (Users.ForcePasswordReset) and keeps its login password here (a local account,
        /// Users.UserType 0).
        /// </summary>
        /// <param name="user">
        /// The user.
        /// </param>
        /// <returns>
        /// True when the user must change it.
        /// </returns>
        public static bool NeedsLoginPasswordReset(this Users user)
        {
            return user.ForcePasswordReset && user.UserType == UsersExtensions.LocalUserType;
        }

        /// <summary>
        /// Whether the user must change the approval password: the account is flagged
        /// (Users.ForceApprovalPasswordReset) and uses approval passwords, as admin users and the
        /// users of sites that enforce change approval do.
        /// </summary>
        /// <param name="user">
        /// The user.
        /// </param>
        /// <param name="securityOptions">
        /// The security options of the user's site.
        /// </param>
        /// <returns>
        /// True when the user must change it.
        /// </returns>
        public static bool NeedsApprovalPasswordReset(this Users user, SecurityOptionsAccessor securityOptions)
        {
            return user.ForceApprovalPasswordReset && (user.IsAdmin || securityOptions.GetEnforceChangeApproval());
        }
    }
}
