namespace ActiveDirectoryLogin.Models.Change_Approval
{
    using System;
    using System.Security.Cryptography;
    using System.Text;
    using RCWebViewDBLibrary.Components.Change_Approval;
    using RCWebViewDBLibrary.Components.User_Passwords;
    using RCWebViewDBLibrary.Database_Accessors;
    using RCWebViewDBLibrary.Database_Accessors.Change_Approval;
    using RCWebViewDBLibrary.Database_Accessors.SiteSecurityOptions;
    using Torrinor.BusinessDomains.Users;
    using Torrinor.WebView.WebApp.Response;

    /// <summary>
    /// Gives a user an approval for a request with the user's approval password: when the
    /// password is right, the user's approval session is stored with a new token, the hash of the
    /// request, the user as the approving user and an expiration time the site's approval period
    /// (ChangeApprovalMins, at least one minute, so that the approved request can follow) from
    /// now. A wrong password counts towards the lockout of the user's account.
    /// </summary>
    public class ApprovalSessionCreator
    {
        /// <summary>
        /// The bytes of a new approval token.
        /// </summary>
        private const int TokenSize = 32;

        /// <summary>
        /// Initializes a new instance of the <see cref="ApprovalSessionCreator"/> class, and gives
        /// the approval when the password is right.
        /// </summary>
        /// <param name="userInfoFactory">
        /// The user info factory of the request.
        /// </param>
        /// <param name="databaseAccessor">
        /// The accessor of the main database; the caller owns it.
        /// </param>
        /// <param name="parameters">
        /// The user, password, site and request.
        /// </param>
        public ApprovalSessionCreator(IUserInfoFactory userInfoFactory, IDatabaseAccessor databaseAccessor, SessionCreationParameters parameters)
        {
            int userId = parameters.UserPermissions.UserId;

            var lockoutHandler = LockoutHandlerProvider.GetLockoutHandler(userInfoFactory, databaseAccessor, parameters.SiteId, userId);
            var passwordAuthenticator = new ApprovalPasswordAuthenticator(
                lockoutHandler,
                new PasswordAccessor(databaseAccessor, parameters.UserPermissions),
                parameters.ApprovalPassword);

            this.HttpResponse = passwordAuthenticator.HttpResponse;
            this.DidUserGetLockedOut = passwordAuthenticator.DidUserGetLockedOut;

            if (passwordAuthenticator.IsAuthenticated)
            {
                int approvalMinutes = Math.Max(1, new SecurityOptionsAccessor(databaseAccessor, parameters.SiteId).GetSecurityOptions().ChangeApprovalMins);

                this.ApprovalToken = ApprovalSessionCreator.CreateToken();
                this.Hash = new ApprovalHasher(parameters.RequestData, parameters.ValidationType).Hash;

                new ApprovalAccessor(databaseAccessor, userId).CreateApproval(
                    parameters.SessionId,
                    this.ApprovalToken,
                    this.Hash,
                    parameters.ValidationType,
                    DateTime.Now.AddMinutes(approvalMinutes));
            }
        }

        /// <summary>
        /// Gets the token of the new approval; null when none was given.
        /// </summary>
        public string ApprovalToken { get; }

        /// <summary>
        /// Gets the hash of the approved request; null when no approval was given.
        /// </summary>
        public string Hash { get; }

        /// <summary>
        /// Gets a value indicating whether the wrong password locked the user's account out.
        /// </summary>
        public bool DidUserGetLockedOut { get; }

        /// <summary>
        /// Gets the answer of the password check (see <see cref="ApprovalPasswordAuthenticator"/>).
        /// </summary>
        public HttpResponse HttpResponse { get; }

        private static string CreateToken()
        {
            byte[] tokenBytes = new byte[ApprovalSessionCreator.TokenSize];
            using (RandomNumberGenerator random = RandomNumberGenerator.Create())
            {
                random.GetBytes(tokenBytes);
            }

            var token = new StringBuilder(tokenBytes.Length * 2);
            foreach (byte tokenByte in tokenBytes)
            {
                token.Append(tokenByte.ToString("x2"));
            }

            return token.ToString();
        }
    }
}
