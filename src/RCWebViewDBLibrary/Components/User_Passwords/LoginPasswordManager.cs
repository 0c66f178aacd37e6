namespace RCWebViewDBLibrary.Components.User_Passwords
{
    using System.Linq;
    using RCWebViewDBLibrary.Database_Accessors;
    using RCWebViewDBLibrary.Models;
    using Torrinor.BusinessDomains.Users;
    using Torrinor.WebView.WebApp.Response;

    /// <summary>
    /// Changes a user's login password; the change is made when the manager is created. The
    /// current password is checked as a login to the site is (<see cref="LoginValidator"/>, with
    /// its lockout), and the new password must be given and differ from it. Only local accounts
    /// (Users.UserType 0) have a login password here: directory accounts change theirs in the
    /// directory. The change clears the failed logins and the demand to change the password.
    /// Statuses: 200 changed; 410 wrong user name or password; 507 locked out; 509 not a local
    /// account; 510 no new password, or the same as the current one.
    /// </summary>
    public class LoginPasswordManager
    {
        /// <summary>
        /// The status of an account whose login password is not kept here.
        /// </summary>
        public const int NotLocalAccountStatus = 509;

        /// <summary>
        /// The status of a new password that cannot be used.
        /// </summary>
        public const int InvalidNewPasswordStatus = 510;

        private const int LocalUserType = 0;

        /// <summary>
        /// Initializes a new instance of the <see cref="LoginPasswordManager"/> class and changes
        /// the password.
        /// </summary>
        /// <param name="userInfoFactory">
        /// Gives the permissions of the account, through which its password is read and set.
        /// </param>
        /// <param name="databaseAccessor">
        /// The accessor of the main database; the caller owns it.
        /// </param>
        /// <param name="sitePath">
        /// The path of the site ("Admin" for the Admin site).
        /// </param>
        /// <param name="userName">
        /// The user's login name.
        /// </param>
        /// <param name="loginPassword">
        /// The current login password.
        /// </param>
        /// <param name="newPassword">
        /// The new login password.
        /// </param>
        public LoginPasswordManager(IUserInfoFactory userInfoFactory, IDatabaseAccessor databaseAccessor, string sitePath, string userName, string loginPassword, string newPassword)
        {
            LoginValidationResult validation = new LoginValidator(userInfoFactory, databaseAccessor, sitePath, userName, loginPassword).Validate();
            if (!validation.CredentialsValid)
            {
                this.ErrorResult = validation.HttpResponse;
                return;
            }

            Users user = databaseAccessor.GetTable<Users>().First(account => account.Id == validation.UserId);
            this.UserId = user.Id;
            this.SiteId = user.SiteId ?? 0;

            if (validation.LoggedInViaADGroup || user.UserType != LoginPasswordManager.LocalUserType)
            {
                this.ErrorResult = new HttpResponse(LoginPasswordManager.NotLocalAccountStatus, "509 - The login password of a directory account is changed in the directory.");
                return;
            }

            if (string.IsNullOrEmpty(newPassword) || newPassword == loginPassword)
            {
                this.ErrorResult = new HttpResponse(LoginPasswordManager.InvalidNewPasswordStatus, "510 - The new password must not be empty or the same as the current password.");
                return;
            }

            user.FailedLoginAttempts = 0;
            user.LockedOutTime = null;
            new PasswordAccessor(databaseAccessor, userInfoFactory.GetPermissions(user.Id))
                .SetLoginPassword(new LoginPasswordEncrypter(newPassword), false);

            this.ErrorResult = HttpResponse.GetSuccessResponse();
            this.UpdateSuccessful = true;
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
        /// Gets the id of the account; 0 when the user name and password were not valid.
        /// </summary>
        public int UserId { get; }

        /// <summary>
        /// Gets the site of the account; 0 for the Admin site or when the user name and password
        /// were not valid.
        /// </summary>
        public int SiteId { get; }
    }
}
