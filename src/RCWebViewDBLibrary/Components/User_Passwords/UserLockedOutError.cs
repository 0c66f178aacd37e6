namespace RCWebViewDBLibrary.Components.User_Passwords
{
    using Torrinor.WebView.WebApp.Response;

    /// <summary>
    /// The answer to a login of an account that is locked out after too many failed logins:
    /// status 507.
    /// </summary>
    public class UserLockedOutError : HttpResponse
    {
        /// <summary>
        /// The status of a locked out account.
        /// </summary>
        public const int LockedOutStatus = 507;

        /// <summary>
        /// Initializes a new instance of the <see cref="UserLockedOutError"/> class.
        /// </summary>
        /// <param name="remainingLockedOutTime">
        /// The minutes until the account can log in again; null when it stays locked out until an
        /// administrator unlocks it.
        /// </param>
        public UserLockedOutError(int? remainingLockedOutTime)
            : base(UserLockedOutError.LockedOutStatus, UserLockedOutError.GetMessage(remainingLockedOutTime))
        {
            this.RemainingLockedOutTime = remainingLockedOutTime;
        }

        /// <summary>
        /// Gets the minutes until the account can log in again; null when it stays locked out
        /// until an administrator unlocks it.
        /// </summary>
        public int? RemainingLockedOutTime { get; }

        private static string GetMessage(int? remainingLockedOutTime)
        {
            return remainingLockedOutTime.HasValue
                ? "507 - Account Locked Out: Too many failed login attempts. Try again in " + remainingLockedOutTime.Value + " minute(s)."
                : "507 - Account Locked Out: Too many failed login attempts. Contact your administrator to unlock the account.";
        }
    }
}
