namespace RCWebViewDBLibrary.Components.Change_Approval
{
    using System;
    using RCWebViewDBLibrary.Database_Accessors.Change_Approval;
    using RCWebViewDBLibrary.Database_Accessors.SiteSecurityOptions;

    /// <summary>
    /// Decides whether a change request can go ahead on the user's stored approval without the
    /// approval password being asked for again: the site enforces no change approval, or the user
    /// holds an approval, given in the same browser session, that has not expired. A held approval
    /// is then made to cover the new request (its hash replaces the approved one).
    /// </summary>
    public class ApprovalSessionValidator
    {
        /// <summary>
        /// Checks the user's stored approval for the request.
        /// </summary>
        /// <param name="securityAccessor">
        /// The security options of the site the change is made on.
        /// </param>
        /// <param name="approvalAccessor">
        /// The approval session of the user.
        /// </param>
        /// <param name="sessionId">
        /// The ASP.NET session id of the request.
        /// </param>
        /// <param name="requestHash">
        /// The hash of the request (see ApprovalHasher).
        /// </param>
        public ApprovalSessionValidator(SecurityOptionsAccessor securityAccessor, ApprovalAccessor approvalAccessor, string sessionId, string requestHash)
        {
            var storedSession = approvalAccessor.ApprovalSession;

            if (!securityAccessor.GetEnforceChangeApproval())
            {
                // Nothing needs approving on the site, so no approval is handed out.
                this.ValidSession = true;
            }
            else if (approvalAccessor.HasCurrentApproval()
                && string.Equals(storedSession.SessionId, sessionId, StringComparison.Ordinal))
            {
                approvalAccessor.ApproveRequest(requestHash);

                this.ValidSession = true;
                this.ApprovalToken = storedSession.ApprovalToken;
            }
        }

        /// <summary>
        /// True when the request can go ahead without the approval password.
        /// </summary>
        public bool ValidSession { get; }

        /// <summary>
        /// The token of the user's approval, to be kept in the browser session; null when the
        /// user holds none or the site enforces no change approval.
        /// </summary>
        public string ApprovalToken { get; }
    }
}
