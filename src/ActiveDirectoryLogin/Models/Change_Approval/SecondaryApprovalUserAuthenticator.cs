namespace ActiveDirectoryLogin.Models.Change_Approval
{
    using RCWebViewDBLibrary.Database_Accessors.Change_Approval;
    using Torrinor.WebView.WebApp.Response;

    /// <summary>
    /// Has a second user confirm the user's approval with the second user's approval password.
    /// The user must hold an approval that has not expired, and the second user must be another
    /// user of the site. A confirmation sets the second user as the approving user of the
    /// approval. Every failed confirmation is counted with the approval; when the count reaches
    /// the site's login attempts limit, or the second user's account gets locked out, the approval
    /// is withdrawn and the user counts as locked out of the session.
    /// </summary>
    public class SecondaryApprovalUserAuthenticator
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SecondaryApprovalUserAuthenticator"/>
        /// class, and confirms the approval when the second user and password are right.
        /// </summary>
        /// <param name="secondaryApprovalUserAccessor">
        /// The second user.
        /// </param>
        /// <param name="passwordAuthenticator">
        /// The check of the second user's approval password.
        /// </param>
        /// <param name="approvalAccessor">
        /// The approval session of the user whose approval is confirmed.
        /// </param>
        public SecondaryApprovalUserAuthenticator(
            SecondaryApprovalUserAccessor secondaryApprovalUserAccessor,
            ApprovalPasswordAuthenticator passwordAuthenticator,
            ApprovalAccessor approvalAccessor)
        {
            if (!approvalAccessor.HasCurrentApproval())
            {
                this.HttpResponse = new HttpResponse((int)SessionStatus.ApprovalRequired, "Not Authenticated");
                return;
            }

            int secondaryUserId = secondaryApprovalUserAccessor.UserId;
            bool isAnotherUser = secondaryUserId > 0 && secondaryUserId != approvalAccessor.ApprovalSession.UserId;

            if (isAnotherUser && passwordAuthenticator.IsAuthenticated)
            {
                approvalAccessor.ConfirmBySecondaryUser(secondaryUserId);
                this.HttpResponse = new HttpResponse((int)ValidationStatus.Validated, "Success");
                return;
            }

            int failedAttempts = approvalAccessor.RegisterFailedSecondaryApproval();
            int attemptsLimit = passwordAuthenticator.AttemptsLimit;
            bool limitReached = attemptsLimit > 0 && failedAttempts >= attemptsLimit;

            this.DidUserGetLockedOut = (isAnotherUser && passwordAuthenticator.DidUserGetLockedOut) || limitReached;

            if (this.DidUserGetLockedOut)
            {
                approvalAccessor.WithdrawApproval();
                this.HttpResponse = new ValidatePasswordFailureHttpResponse(0);
            }
            else
            {
                this.HttpResponse = new ValidatePasswordFailureHttpResponse(attemptsLimit > 0 ? attemptsLimit - failedAttempts : -1);
            }
        }

        /// <summary>
        /// Gets a value indicating whether the failed confirmation ended the approval: the second
        /// user's account got locked out, or the failed confirmations reached the site's limit.
        /// </summary>
        public bool DidUserGetLockedOut { get; }

        /// <summary>
        /// Gets the answer: status 200 when confirmed; 401 "Not Authenticated" when the user holds
        /// no approval; otherwise a <see cref="ValidatePasswordFailureHttpResponse"/> (401) with
        /// the confirmations left (0 when the approval ended, -1 when the site sets no limit).
        /// </summary>
        public HttpResponse HttpResponse { get; }
    }
}
