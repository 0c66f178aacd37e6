namespace ActiveDirectoryLogin.Models.Change_Approval
{
    using RCWebViewDBLibrary.Components.User_Passwords;
    using Torrinor.WebView.WebApp.Response;

    /// <summary>
    /// Checks an approval password against the user's stored approval password, counting a wrong
    /// one towards the lockout of the user's account. The check is made once, when a result is
    /// first read.
    /// </summary>
    public class ApprovalPasswordAuthenticator
    {
        private readonly ApprovalLockoutHandler lockoutHandler;

        private readonly PasswordAccessor passwordAccessor;

        private readonly string password;

        private bool isChecked;

        private bool isAuthenticated;

        private bool didUserGetLockedOut;

        private HttpResponse httpResponse;

        /// <summary>
        /// Initializes a new instance of the <see cref="ApprovalPasswordAuthenticator"/> class.
        /// </summary>
        /// <param name="lockoutHandler">
        /// The lockout of the account whose password is checked.
        /// </param>
        /// <param name="passwordAccessor">
        /// The passwords of that account.
        /// </param>
        /// <param name="password">
        /// The approval password given, in plain text.
        /// </param>
        public ApprovalPasswordAuthenticator(ApprovalLockoutHandler lockoutHandler, PasswordAccessor passwordAccessor, string password)
        {
            this.lockoutHandler = lockoutHandler;
            this.passwordAccessor = passwordAccessor;
            this.password = password ?? string.Empty;
        }

        /// <summary>
        /// Gets the failed attempts the site allows before a lockout; 0 when it sets no limit.
        /// </summary>
        public int AttemptsLimit
        {
            get
            {
                return this.lockoutHandler.AttemptsLimit;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the password is the account's approval password (and
        /// the account is not locked out).
        /// </summary>
        public bool IsAuthenticated
        {
            get
            {
                this.Check();
                return this.isAuthenticated;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this wrong password locked the account out.
        /// </summary>
        public bool DidUserGetLockedOut
        {
            get
            {
                this.Check();
                return this.didUserGetLockedOut;
            }
        }

        /// <summary>
        /// Gets the answer: status 200 for the right password; a
        /// <see cref="ValidatePasswordFailureHttpResponse"/> (401) with the attempts left (-1 when
        /// the site sets no limit) for a wrong one; a <see cref="UserLockedOutError"/> (507) when
        /// the account is locked out.
        /// </summary>
        public HttpResponse HttpResponse
        {
            get
            {
                this.Check();
                return this.httpResponse;
            }
        }

        private void Check()
        {
            if (this.isChecked)
            {
                return;
            }

            this.isChecked = true;

            if (this.lockoutHandler.IsLockedOut())
            {
                this.httpResponse = new UserLockedOutError(this.lockoutHandler.RemainingLockedOutTime);
            }
            else if (this.passwordAccessor.IsApprovalPassword(this.password))
            {
                this.lockoutHandler.Reset();
                this.isAuthenticated = true;
                this.httpResponse = new HttpResponse((int)ValidationStatus.Validated, "Success");
            }
            else if (this.lockoutHandler.RegisterFailedAttempt())
            {
                this.didUserGetLockedOut = true;
                this.httpResponse = new UserLockedOutError(this.lockoutHandler.RemainingLockedOutTime);
            }
            else
            {
                this.httpResponse = new ValidatePasswordFailureHttpResponse(this.lockoutHandler.AttemptsRemaining ?? -1);
            }
        }
    }
}
