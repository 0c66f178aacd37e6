namespace RCWebViewDBLibrary.Components.User_Passwords
{
    using Torrinor.WebView.WebApp.Response;

    /// <summary>
    /// The outcome of a <see cref="LoginValidator"/>.
    /// </summary>
    public class LoginValidationResult
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LoginValidationResult"/> class.
        /// </summary>
        /// <param name="httpResponse">
        /// The answer: success, the failure, or a <see cref="UserLockedOutError"/>.
        /// </param>
        /// <param name="credentialsValid">
        /// Whether the user name and password are valid.
        /// </param>
        /// <param name="loggedInViaADGroup">
        /// Whether the user was let in as a member of an Active Directory group account.
        /// </param>
        /// <param name="userId">
        /// The id of the account logged in to; 0 when there is none.
        /// </param>
        public LoginValidationResult(HttpResponse httpResponse, bool credentialsValid, bool loggedInViaADGroup, int userId)
        {
            this.HttpResponse = httpResponse;
            this.CredentialsValid = credentialsValid;
            this.LoggedInViaADGroup = loggedInViaADGroup;
            this.UserId = userId;
        }

        /// <summary>
        /// Gets the answer: success, the failure, or a <see cref="UserLockedOutError"/>.
        /// </summary>
        public HttpResponse HttpResponse { get; }

        /// <summary>
        /// Gets a value indicating whether the user name and password are valid.
        /// </summary>
        public bool CredentialsValid { get; }

        /// <summary>
        /// Gets a value indicating whether the user was let in as a member of an Active Directory
        /// group account (Users.UserType 2); the account then has the group's name, not the name
        /// the user entered.
        /// </summary>
        public bool LoggedInViaADGroup { get; }

        /// <summary>
        /// Gets the id of the account logged in to (Users.Id); 0 when there is none.
        /// </summary>
        public int UserId { get; }
    }
}
