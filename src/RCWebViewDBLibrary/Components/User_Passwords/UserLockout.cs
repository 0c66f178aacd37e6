namespace RCWebViewDBLibrary.Components.User_Passwords
{
    using System;
    using RCWebViewDBLibrary.Database_Accessors;
    using RCWebViewDBLibrary.Models;

    /// <summary>
    /// Locks an account out after too many failed logins, as the security options of its site
    /// say:
    /// <list type="bullet">
    /// <item>Every failed login adds one to <c>Users.FailedLoginAttempts</c>. When the count
    /// reaches <c>SecurityOption.LoginAttemptsLimit</c> the account is locked out:
    /// <c>Users.LockedOutTime</c> is set to the time (UTC). A limit of 0 never locks out.</item>
    /// <item><c>SecurityOption.LockoutOption</c> is how the account is unlocked: after that many
    /// minutes, or, when 0, only by an administrator. A lockout whose time has passed is lifted
    /// at the next login, and the count starts again from 0.</item>
    /// </list>
    /// For example, with a limit of 3 and 15 minutes, the third wrong password locks the account
    /// out for 15 minutes. Changes are submitted through the caller's accessor.
    /// </summary>
    public class UserLockout
    {
        private readonly IDatabaseAccessor databaseAccessor;

        private readonly Users user;

        private readonly SecurityOption securityOptions;

        /// <summary>
        /// Initializes a new instance of the <see cref="UserLockout"/> class.
        /// </summary>
        /// <param name="databaseAccessor">
        /// The accessor the user's row was read with; the caller owns it.
        /// </param>
        /// <param name="user">
        /// The user's row.
        /// </param>
        /// <param name="securityOptions">
        /// The security options of the user's site.
        /// </param>
        public UserLockout(IDatabaseAccessor databaseAccessor, Users user, SecurityOption securityOptions)
        {
            this.databaseAccessor = databaseAccessor;
            this.user = user;
            this.securityOptions = securityOptions;
        }

        /// <summary>
        /// Gets the failed logins left before the account is locked out; null when the site sets
        /// no limit.
        /// </summary>
        public int? AttemptsRemaining
        {
            get
            {
                return this.securityOptions.LoginAttemptsLimit > 0
                    ? Math.Max(0, this.securityOptions.LoginAttemptsLimit - this.user.FailedLoginAttempts)
                    : (int?)null;
            }
        }

        /// <summary>
        /// Gets the whole minutes (rounded up) until the lockout ends; null when the account is
        /// not locked out or stays locked out until an administrator unlocks it.
        /// </summary>
        public int? RemainingLockedOutTime
        {
            get
            {
                DateTime? end = this.GetLockoutEnd();
                if (!this.user.LockedOutTime.HasValue || !end.HasValue)
                {
                    return null;
                }

                return Math.Max(1, (int)Math.Ceiling((end.Value - DateTime.UtcNow).TotalMinutes));
            }
        }

        /// <summary>
        /// Whether the account is locked out now. A lockout whose time has passed is lifted here.
        /// </summary>
        /// <returns>
        /// True while the account is locked out.
        /// </returns>
        public bool IsLockedOut()
        {
            if (!this.user.LockedOutTime.HasValue)
            {
                return false;
            }

            DateTime? end = this.GetLockoutEnd();
            if (end.HasValue && end.Value <= DateTime.UtcNow)
            {
                this.Reset();
                return false;
            }

            return true;
        }

        /// <summary>
        /// Counts a failed login, and locks the account out when the count reaches the site's
        /// limit.
        /// </summary>
        /// <returns>
        /// True when the account is now locked out.
        /// </returns>
        public bool RegisterFailedAttempt()
        {
            this.user.FailedLoginAttempts++;

            int limit = this.securityOptions.LoginAttemptsLimit;
            if (limit > 0 && this.user.FailedLoginAttempts >= limit && !this.user.LockedOutTime.HasValue)
            {
                this.user.LockedOutTime = DateTime.UtcNow;
            }

            this.databaseAccessor.SubmitChanges();

            return this.user.LockedOutTime.HasValue;
        }

        /// <summary>
        /// Clears the failed logins and any lockout.
        /// </summary>
        public void Reset()
        {
            this.user.FailedLoginAttempts = 0;
            this.user.LockedOutTime = null;

            this.databaseAccessor.SubmitChanges();
        }

        private DateTime? GetLockoutEnd()
        {
            int minutes = this.securityOptions.LockoutOption;

            return this.user.LockedOutTime.HasValue && minutes > 0
                ? this.user.LockedOutTime.Value.AddMinutes(minutes)
                : (DateTime?)null;
        }
    }
}
