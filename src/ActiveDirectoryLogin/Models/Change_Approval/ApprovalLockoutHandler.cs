namespace ActiveDirectoryLogin.Models.Change_Approval
{
    using RCWebViewDBLibrary.Components.User_Passwords;
    using RCWebViewDBLibrary.Models;

    /// <summary>
    /// Counts failed approval passwords against a user's account, with the same count and lockout
    /// as failed logins (<see cref="UserLockout"/>): when the failures reach the site's login
    /// attempts limit, the account is locked out. Without an account (no such user) nothing is
    /// counted and nothing is locked out.
    /// </summary>
    public class ApprovalLockoutHandler
    {
        private readonly UserLockout userLockout;

        private readonly SecurityOption securityOptions;

        /// <summary>
        /// Initializes a new instance of the <see cref="ApprovalLockoutHandler"/> class.
        /// </summary>
        /// <param name="userLockout">
        /// The lockout of the user's account; null when there is no such user.
        /// </param>
        /// <param name="securityOptions">
        /// The security options of the site.
        /// </param>
        public ApprovalLockoutHandler(UserLockout userLockout, SecurityOption securityOptions)
        {
            this.userLockout = userLockout;
            this.securityOptions = securityOptions;
        }

        /// <summary>
        /// Gets the failed attempts the site allows before a lockout; 0 when it sets no limit.
        /// </summary>
        public int AttemptsLimit
        {
            get
            {
                return this.securityOptions.LoginAttemptsLimit;
            }
        }

        /// <summary>
        /// Gets the failed attempts left before the account is locked out; null when the site sets
        /// no limit or there is no account.
        /// </summary>
        public int? AttemptsRemaining
        {
            get
            {
                return this.userLockout?.AttemptsRemaining;
            }
        }

        /// <summary>
        /// Gets the minutes until the lockout ends; null when the account is not locked out or
        /// stays locked out until an administrator unlocks it.
        /// </summary>
        public int? RemainingLockedOutTime
        {
            get
            {
                return this.userLockout?.RemainingLockedOutTime;
            }
        }

        /// <summary>
        /// Whether the account is locked out now.
        /// </summary>
        /// <returns>
        /// True while the account is locked out.
        /// </returns>
        public bool IsLockedOut()
        {
            return this.userLockout != null && this.userLockout.IsLockedOut();
        }

        /// <summary>
        /// Counts a failed attempt, locking the account out when the count reaches the limit.
        /// </summary>
        /// <returns>
        /// True when the account is now locked out.
        /// </returns>
        public bool RegisterFailedAttempt()
        {
            return this.userLockout != null && this.userLockout.RegisterFailedAttempt();
        }

        /// <summary>
        /// Clears the failed attempts of the account after a right password.
        /// </summary>
        public void Reset()
        {
            this.userLockout?.Reset();
        }
    }
}
