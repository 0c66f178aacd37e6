namespace RCWebViewDBLibrary.Models
{
    /// <summary>
    /// The security settings of a site as the client sends them (JSON): change approval and login
    /// lockout, the same settings as a SecurityOption row.
    /// </summary>
    public class SiteSecurityConfig
    {
        /// <summary>
        /// Whether changes on the site need an approval.
        /// </summary>
        public bool EnforceChangeApproval { get; set; }

        /// <summary>
        /// How many minutes an approval holds.
        /// </summary>
        public int ChangeApprovalMins { get; set; }

        /// <summary>
        /// Failed logins allowed before the account is locked out; 0 means no limit.
        /// </summary>
        public int LoginAttemptsLimit { get; set; }

        /// <summary>
        /// How a locked out account is unlocked (SecurityOption.LockoutOption).
        /// </summary>
        public int LockoutOption { get; set; }
    }
}
