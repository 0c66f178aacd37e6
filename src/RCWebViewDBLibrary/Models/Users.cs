namespace RCWebViewDBLibrary.Models
{
    using System;
    using System.Data.Linq.Mapping;

    /// <summary>
    /// A user account; users of the Admin site have no site id.
    /// </summary>
    [Table(Name = "Users")]
    public partial class Users
    {
        [Column(IsPrimaryKey = true, IsDbGenerated = true)]
        public int Id { get; set; }

        /// <summary>
        /// The login name.
        /// </summary>
        [Column(CanBeNull = false)]
        public string UserID { get; set; }

        /// <summary>
        /// The name shown for the user; null when none is set.
        /// </summary>
        [Column]
        public string Name { get; set; }

        [Column]
        public int? SiteId { get; set; }

        [Column]
        public bool IsAdmin { get; set; }

        [Column]
        public bool IsLocalUserAccount { get; set; }

        [Column]
        public bool? SAMLUser { get; set; }

        [Column]
        public int FailedLoginAttempts { get; set; }

        [Column]
        public DateTime? LockedOutTime { get; set; }

        [Column]
        public string ApprovalPasswordHash { get; set; }

        /// <summary>
        /// The hash of the login password of a local account, with its salt and iteration count
        /// (<c>User_Passwords.PasswordEncrypter</c>); null when none is set.
        /// </summary>
        [Column]
        public string LoginPasswordHash { get; set; }

        /// <summary>
        /// Whether the user must change the login password at the next login.
        /// </summary>
        [Column]
        public bool ForcePasswordReset { get; set; }

        /// <summary>
        /// Whether the user must change the approval password at the next login.
        /// </summary>
        [Column]
        public bool ForceApprovalPasswordReset { get; set; }

        /// <summary>
        /// How the user signs in: 0 with a local password, 1 through LDAP, 2 through an Active
        /// Directory group.
        /// </summary>
        [Column]
        public int UserType { get; set; }

        /// <summary>
        /// The user's default after-hours report template, if any.
        /// </summary>
        [Column]
        public int? AfterHoursReportTemplateId { get; set; }
    }
}
