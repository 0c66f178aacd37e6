namespace RCWebViewDBLibrary.Components.User_Passwords
{
    using Torrinor.WebView.WebApp.Response;

    /// <summary>
    /// The outcome of a password change.
    /// </summary>
    public class PasswordUpdateResult
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PasswordUpdateResult"/> class.
        /// </summary>
        /// <param name="errorResult">
        /// The answer: success or the failure.
        /// </param>
        /// <param name="updateSuccessful">
        /// Whether the password was changed.
        /// </param>
        /// <param name="userId">
        /// The id of the account; 0 when none was found.
        /// </param>
        /// <param name="siteId">
        /// The site of the account; 0 for the Admin site or when none was found.
        /// </param>
        public PasswordUpdateResult(HttpResponse errorResult, bool updateSuccessful, int userId, int siteId)
        {
            this.ErrorResult = errorResult;
            this.UpdateSuccessful = updateSuccessful;
            this.UserId = userId;
            this.SiteId = siteId;
        }

        /// <summary>
        /// Gets the answer: success (status 200) or the failure.
        /// </summary>
        public HttpResponse ErrorResult { get; }

        /// <summary>
        /// Gets a value indicating whether the password was changed.
        /// </summary>
        public bool UpdateSuccessful { get; }

        /// <summary>
        /// Gets the id of the account; 0 when none was found.
        /// </summary>
        public int UserId { get; }

        /// <summary>
        /// Gets the site of the account; 0 for the Admin site or when none was found.
        /// </summary>
        public int SiteId { get; }
    }
}
