namespace RCWebViewDBLibrary.Database_Accessors.Change_Approval
{
    using RCWebViewDBLibrary.Models;

    /// <summary>
    /// Reads and counts the failed attempts to have a user's approval confirmed by a second user,
    /// kept with the approval (ApprovalSession.FailedSecondaryApprovalAttempts). The changes are
    /// submitted by the <see cref="ApprovalAccessor"/> that uses it.
    /// </summary>
    public class FailedSecondaryApprovalAttemptsAccessor
    {
        /// <summary>
        /// Counts one more failed attempt for the approval.
        /// </summary>
        /// <param name="approvalSession">
        /// The approval.
        /// </param>
        /// <returns>
        /// The failed attempts, this one included.
        /// </returns>
        public int AddFailedAttempt(ApprovalSession approvalSession)
        {
            approvalSession.FailedSecondaryApprovalAttempts++;

            return approvalSession.FailedSecondaryApprovalAttempts;
        }

        /// <summary>
        /// Starts the count of failed attempts for the approval again from 0.
        /// </summary>
        /// <param name="approvalSession">
        /// The approval.
        /// </param>
        public void ClearFailedAttempts(ApprovalSession approvalSession)
        {
            approvalSession.FailedSecondaryApprovalAttempts = 0;
        }
    }
}
