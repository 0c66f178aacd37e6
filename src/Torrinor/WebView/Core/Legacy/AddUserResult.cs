namespace Torrinor.WebView.Core.Legacy
{
    /// <summary>
    /// The outcome of <see cref="LegacyDataAccessor.AddUser"/>: a status code (200 when the user
    /// was added, 501 when the site already has a user of that name) and an error message.
    /// </summary>
    public class AddUserResult
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AddUserResult"/> class.
        /// </summary>
        /// <param name="statusCode">
        /// The status code.
        /// </param>
        /// <param name="errorMessage">
        /// The error message; empty on success.
        /// </param>
        public AddUserResult(int statusCode, string errorMessage)
        {
            this.StatusCode = statusCode;
            this.ErrorMessage = errorMessage;
        }

        /// <summary>
        /// Gets the status code: 200 added, 501 the user exists already, 500 not added.
        /// </summary>
        public int StatusCode { get; }

        /// <summary>
        /// Gets the error message; empty on success.
        /// </summary>
        public string ErrorMessage { get; }
    }
}
