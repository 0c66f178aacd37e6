namespace RCWebViewDBLibrary.Database_Accessors.Change_Approval
{
    using System;
    using System.Linq;
    using RCWebViewDBLibrary.Components.Change_Approval;
    using RCWebViewDBLibrary.Database_Accessors.SiteSecurityOptions;
    using RCWebViewDBLibrary.Models;

    /// <summary>
    /// Reads and updates the approval session of one user.
    /// </summary>
    public class ApprovalAccessor
    {
        private readonly IDatabaseAccessor databaseAccessor;
        private readonly int userId;
        private readonly FailedSecondaryApprovalAttemptsAccessor failedSecondaryApprovalAttemptsAccessor;
        private ApprovalSession approvalSession;

        /// <summary>
        /// An accessor of the approval session of the user.
        /// </summary>
        public ApprovalAccessor(IDatabaseAccessor databaseAccessor, int userId)
            : this(databaseAccessor, userId, new FailedSecondaryApprovalAttemptsAccessor())
        {
        }

        /// <summary>
        /// An accessor of the approval session of the user that counts failed confirmations by a
        /// second user through the given accessor.
        /// </summary>
        public ApprovalAccessor(IDatabaseAccessor databaseAccessor, int userId, FailedSecondaryApprovalAttemptsAccessor failedSecondaryApprovalAttemptsAccessor)
        {
            this.databaseAccessor = databaseAccessor;
            this.userId = userId;
            this.failedSecondaryApprovalAttemptsAccessor = failedSecondaryApprovalAttemptsAccessor;
        }

        /// <summary>
        /// The stored approval session of the user; when there is none, an empty session (no
        /// token, no hash, ValidationTypes.Forms, no expiration time) that is not stored.
        /// </summary>
        public ApprovalSession ApprovalSession
        {
            get
            {
                if (this.approvalSession == null)
                {
                    this.approvalSession = this.databaseAccessor.GetTable<ApprovalSession>().FirstOrDefault(session => session.UserId == this.userId)
                        ?? new ApprovalSession { UserId = this.userId };
                }

                return this.approvalSession;
            }
        }

        /// <summary>
        /// Keeps an approval that still holds valid for at least the given minutes from now, but
        /// never longer from now than the approval period of the site (ChangeApprovalMins). An
        /// expired or missing approval is not renewed.
        /// </summary>
        public void ExtendApproval(int minutes, SecurityOptionsAccessor securityOptions)
        {
            var session = this.ApprovalSession;
            var now = DateTime.Now;
            if (string.IsNullOrEmpty(session.ApprovalToken) || !session.ExpirationTime.HasValue || session.ExpirationTime.Value <= now)
            {
                return;
            }

            var extensionMinutes = Math.Min(minutes, securityOptions.GetSecurityOptions().ChangeApprovalMins);
            var extendedExpiration = now.AddMinutes(extensionMinutes);
            if (extendedExpiration > session.ExpirationTime.Value)
            {
                session.ExpirationTime = extendedExpiration;
                this.databaseAccessor.SubmitChanges();
            }
        }

        /// <summary>
        /// Whether the user holds an approval that has not expired.
        /// </summary>
        public bool HasCurrentApproval()
        {
            var session = this.ApprovalSession;

            return !string.IsNullOrEmpty(session.ApprovalToken)
                && session.ExpirationTime.HasValue
                && session.ExpirationTime.Value > DateTime.Now;
        }

        /// <summary>
        /// Stores a new approval of the user, given with the user's own approval password in the
        /// browser session, for the request with the hash until the expiration time. It replaces
        /// any earlier approval and its count of failed confirmations.
        /// </summary>
        public void CreateApproval(string sessionId, string approvalToken, string dataHash, ValidationTypes validationType, DateTime expirationTime)
        {
            var session = this.ApprovalSession;
            var table = this.databaseAccessor.GetTable<ApprovalSession>();
            if (table.FirstOrDefault(stored => stored.UserId == this.userId) == null)
            {
                table.InsertOnSubmit(session);
            }

            session.SessionId = sessionId;
            session.ApprovalToken = approvalToken;
            session.DataHash = dataHash;
            session.ValidationType = (int)validationType;
            session.ApprovalUserId = this.userId;
            session.ExpirationTime = expirationTime;
            this.failedSecondaryApprovalAttemptsAccessor.ClearFailedAttempts(session);

            this.databaseAccessor.SubmitChanges();
        }

        /// <summary>
        /// Lets the user's approval cover the request with the hash instead of the one it was
        /// given for. The approval is the user's own again: a confirmation by a second user held
        /// only for the earlier request.
        /// </summary>
        public void ApproveRequest(string dataHash)
        {
            var session = this.ApprovalSession;
            session.DataHash = dataHash;
            session.ApprovalUserId = this.userId;

            this.databaseAccessor.SubmitChanges();
        }

        /// <summary>
        /// Lets the user's approval cover the request with the hash.
        /// </summary>
        public void SetDataHash(string dataHash)
        {
            this.ApprovalSession.DataHash = dataHash;
            this.databaseAccessor.SubmitChanges();
        }

        /// <summary>
        /// Records that a second user confirmed the approval, and starts the count of failed
        /// confirmations again.
        /// </summary>
        public void ConfirmBySecondaryUser(int approvalUserId)
        {
            var session = this.ApprovalSession;
            session.ApprovalUserId = approvalUserId;
            this.failedSecondaryApprovalAttemptsAccessor.ClearFailedAttempts(session);

            this.databaseAccessor.SubmitChanges();
        }

        /// <summary>
        /// Counts a failed confirmation by a second user.
        /// </summary>
        /// <returns>
        /// The failed confirmations since the approval was given, this one included.
        /// </returns>
        public int RegisterFailedSecondaryApproval()
        {
            var failedAttempts = this.failedSecondaryApprovalAttemptsAccessor.AddFailedAttempt(this.ApprovalSession);
            this.databaseAccessor.SubmitChanges();

            return failedAttempts;
        }

        /// <summary>
        /// Withdraws the user's approval: no token, no approved request, no approving user, no
        /// expiration time, no failed confirmations.
        /// </summary>
        public void WithdrawApproval()
        {
            var session = this.ApprovalSession;
            session.ApprovalToken = null;
            session.DataHash = null;
            session.ApprovalUserId = null;
            session.ExpirationTime = null;
            this.failedSecondaryApprovalAttemptsAccessor.ClearFailedAttempts(session);

            this.databaseAccessor.SubmitChanges();
        }
    }
}
