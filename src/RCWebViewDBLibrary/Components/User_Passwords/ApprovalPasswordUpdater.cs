namespace RCWebViewDBLibrary.Components.User_Passwords
{
    /// <summary>
    /// Sets a user's approval password when it is created.
    /// </summary>
    public class ApprovalPasswordUpdater
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ApprovalPasswordUpdater"/> class and sets
        /// the approval password of the accessor's user; an empty password leaves it unset.
        /// </summary>
        /// <param name="passwordAccessor">
        /// The passwords of the user.
        /// </param>
        /// <param name="approvalPassword">
        /// The approval password.
        /// </param>
        /// <param name="forceApprovalPasswordReset">
        /// Whether the user must change it at the next login.
        /// </param>
        public ApprovalPasswordUpdater(PasswordAccessor passwordAccessor, string approvalPassword, bool forceApprovalPasswordReset)
        {
            if (!string.IsNullOrEmpty(approvalPassword))
            {
                passwordAccessor.SetApprovalPassword(new ApprovalPasswordEncrypter(approvalPassword), forceApprovalPasswordReset);
            }
        }
    }
}
