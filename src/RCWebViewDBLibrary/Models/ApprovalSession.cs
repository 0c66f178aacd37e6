namespace RCWebViewDBLibrary.Models
{
    using System;
    using System.Data.Linq.Mapping;

    /// <summary>
    /// The change approval of a user: the user validated a change request with their approval
    /// password, which approves that request (by its hash) in one browser session until the
    /// expiration time. A user has at most one approval session.
    /// </summary>
    [Table(Name = "ApprovalSession")]
    public partial class ApprovalSession
    {
        /// <summary>
        /// The user who validated the approval and makes the approved changes.
        /// </summary>
        [Column(IsPrimaryKey = true)]
        public int UserId { get; set; }

        /// <summary>
        /// The ASP.NET session id of the browser session the approval was given in.
        /// </summary>
        [Column]
        public string SessionId { get; set; }

        /// <summary>
        /// The token handed to the browser session with the approval.
        /// </summary>
        [Column]
        public string ApprovalToken { get; set; }

        /// <summary>
        /// The hash of the approved request (see ApprovalHasher).
        /// </summary>
        [Column]
        public string DataHash { get; set; }

        /// <summary>
        /// The ValidationTypes value the approved request was hashed with.
        /// </summary>
        [Column]
        public int ValidationType { get; set; }

        /// <summary>
        /// The user whose approval password approved the change: the user of the session for a
        /// primary approval, another user for a secondary approval; null when none.
        /// </summary>
        [Column]
        public int? ApprovalUserId { get; set; }

        /// <summary>
        /// The approval holds until this time; null when there is no approval.
        /// </summary>
        [Column]
        public DateTime? ExpirationTime { get; set; }

        /// <summary>
        /// The failed attempts to have the approval confirmed by a second user since the approval
        /// was given (see FailedSecondaryApprovalAttemptsAccessor).
        /// </summary>
        [Column]
        public int FailedSecondaryApprovalAttempts { get; set; }
    }
}
