namespace RCWebViewDBLibrary.Database_Accessors.Change_Approval
{
    using System;
    using System.Linq;
    using RCWebViewDBLibrary.Database_Accessors.SiteSecurityOptions;
    using RCWebViewDBLibrary.Models;

    /// <summary>
    /// Reads and updates the approval session of one user.
    /// </summary>
    public class ApprovalAccessor
    {
        private readonly IDatabaseAccessor databaseAccessor;
        private readonly int userId;
        private ApprovalSession approvalSession;

        /// <summary>
        /// An accessor of the approval session of the user.
        /// </summary>
        public ApprovalAccessor(IDatabaseAccessor databaseAccessor, int userId)
        {
            this.databaseAccessor = databaseAccessor;
            this.userId = userId;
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
    }
}
