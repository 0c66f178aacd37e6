namespace RCWebViewDBLibrary.Components.Change_Approval
{
    using System;
    using RCWebViewDBLibrary.Database_Accessors.Change_Approval;

    /// <summary>
    /// Decides whether a change request is covered by the user's approval.
    /// </summary>
    public class ChangeRequestValidator
    {
        /// <summary>
        /// Checks the request against the user's stored approval session.
        /// </summary>
        public ChangeRequestValidator(ApprovalAccessor approvalAccessor, RequestsApprovalSession requestsApprovalSession)
        {
            this.IsApproved = IsRequestApproved(approvalAccessor.ApprovalSession, requestsApprovalSession);
        }

        /// <summary>
        /// True when the stored approval was given in the request's browser session, its token and
        /// hash are the ones that browser session holds, the request is the approved one (same
        /// hash) and the approval has not expired.
        /// </summary>
        public bool IsApproved { get; }

        private static bool IsRequestApproved(Models.ApprovalSession storedSession, RequestsApprovalSession request)
        {
            if (request == null || string.IsNullOrEmpty(request.ApprovalToken) || string.IsNullOrEmpty(request.RequestHash))
            {
                return false;
            }

            return string.Equals(storedSession.SessionId, request.SessionId, StringComparison.Ordinal)
                && string.Equals(storedSession.ApprovalToken, request.ApprovalToken, StringComparison.Ordinal)
                && string.Equals(storedSession.DataHash, request.SessionHash, StringComparison.Ordinal)
                && string.Equals(request.SessionHash, request.RequestHash, StringComparison.Ordinal)
                && storedSession.ExpirationTime.HasValue
                && storedSession.ExpirationTime.Value > DateTime.Now;
        }
    }
}
