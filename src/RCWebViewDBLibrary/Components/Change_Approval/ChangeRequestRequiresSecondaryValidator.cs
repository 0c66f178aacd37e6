namespace RCWebViewDBLibrary.Components.Change_Approval
{
    using RCWebViewDBLibrary.Database_Accessors.Change_Approval;

    /// <summary>
    /// Decides whether a change request that needs the approval of a second user is approved: the
    /// request is covered by the user's approval and another user has approved it as well.
    /// </summary>
    public class ChangeRequestRequiresSecondaryValidator
    {
        /// <summary>
        /// Checks the request against the user's stored approval session.
        /// </summary>
        public ChangeRequestRequiresSecondaryValidator(ApprovalAccessor approvalAccessor, RequestsApprovalSession requestsApprovalSession)
        {
            var storedSession = approvalAccessor.ApprovalSession;
            var approvedByAnotherUser = storedSession.ApprovalUserId.HasValue && storedSession.ApprovalUserId.Value != storedSession.UserId;

            this.IsApproved = approvedByAnotherUser && new ChangeRequestValidator(approvalAccessor, requestsApprovalSession).IsApproved;
            this.SecondaryApprovalUserId = this.IsApproved ? storedSession.ApprovalUserId : null;
        }

        /// <summary>
        /// True when the request is approved by the user and by a second user.
        /// </summary>
        public bool IsApproved { get; }

        /// <summary>
        /// The second user who approved the request; null when the request is not approved.
        /// </summary>
        public int? SecondaryApprovalUserId { get; }
    }
}
