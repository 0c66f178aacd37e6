namespace RCWebViewDBLibrary.Components.User_Passwords
{
    /// <summary>
    /// The hash of an approval password (stored in <c>Users.ApprovalPasswordHash</c>), the
    /// password that approves changes on sites that enforce change approval.
    /// </summary>
    public class ApprovalPasswordEncrypter : PasswordEncrypter
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ApprovalPasswordEncrypter"/> class.
        /// </summary>
        /// <param name="password">
        /// The approval password in plain text.
        /// </param>
        public ApprovalPasswordEncrypter(string password)
            : base(password)
        {
        }
    }
}
