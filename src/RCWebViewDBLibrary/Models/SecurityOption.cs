namespace RCWebViewDBLibrary.Models
{
    using System;
    using System.Data.Linq.Mapping;

    /// <summary>
    /// The security options of a site: change approval and login lockout.
    /// </summary>
    [Table(Name = "SecurityOption")]
    public partial class SecurityOption
    {
        [Column(IsPrimaryKey = true)]
        public int SiteId { get; set; }

        [Column]
        public bool EnforceChangeApproval { get; set; }

        [Column]
        public int ChangeApprovalMins { get; set; }

        /// <summary>
        /// Failed logins allowed before the account is locked out; 0 means no limit.
        /// </summary>
        [Column]
        public int LoginAttemptsLimit { get; set; }

        /// <summary>
        /// How a locked out account is unlocked: after this many minutes, or, when 0, only by an
        /// administrator (<c>User_Passwords.UserLockout</c>).
        /// </summary>
        [Column]
        public int LockoutOption { get; set; }
    }
}
