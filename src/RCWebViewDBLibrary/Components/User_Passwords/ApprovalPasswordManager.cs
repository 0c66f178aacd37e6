namespace RCWebViewDBLibrary.Components.User_Passwords
{
    using System.Linq;
    using RCWebViewDBLibrary.Database_Accessors;
    using RCWebViewDBLibrary.Models;
    using Torrinor.BusinessDomains.Users;
    using Torrinor.WebView.WebApp.Response;

    /// <summary>
    /// Changes a user's approval password, the password that approves changes on sites that
    /// enforce change approval. The user proves who they are with the login password, checked as
    /// a login to the site is (<see cref="LoginValidator"/>, with its lockout; directory and
    /// Active Directory group users too, a group user then changes the group account's approval
    /// password). The approval password must be given and differ from the login password. The
    /// change clears the demand to change the approval password. Statuses: 200 changed; 410
    /// wrong user name or password; 507 locked out; 510 no new password, or the login password.
    /// </summary>
    public class ApprovalPasswordManager
    {
        private readonly IUserInfoFactory userInfoFactory;

        private readonly IDatabaseAccessor databaseAccessor;

        /// <summary>
        /// Initializes a new instance of the <see cref="ApprovalPasswordManager"/> class.
        /// </summary>
        /// <param name="userInfoFactory">
        /// Gives the permissions of the account, through which its password is read and set.
        /// </param>
        /// <param name="databaseAccessor">
        /// The accessor of the main database; the caller owns it.
        /// </param>
        public ApprovalPasswordManager(IUserInfoFactory userInfoFactory, IDatabaseAccessor databaseAccessor)
        {
            this.userInfoFactory = userInfoFactory;
            this.databaseAccessor = databaseAccessor;
        }

        /// <summary>
        /// Changes the approval password of the user.
        /// </summary>
        /// <param name="sitePath">
        /// The path of the user's site ("Admin" for the Admin site).
        /// </param>
        /// <param name="userName">
        /// The user's login name.
        /// </param>
        /// <param name="loginPassword">
        /// The user's login password.
        /// </param>
        /// <param name="newApprovalPassword">
        /// The new approval password.
        /// </param>
        /// <returns>
        /// The outcome, with the account's id and site.
        /// </returns>
        public PasswordUpdateResult TryUpdateApprovalPassword(string sitePath, string userName, string loginPassword, string newApprovalPassword)
        {
            LoginValidationResult validation = new LoginValidator(this.userInfoFactory, this.databaseAccessor, sitePath, userName, loginPassword).Validate();
            if (!validation.CredentialsValid)
            {
                return new PasswordUpdateResult(validation.HttpResponse, false, 0, 0);
            }

            Users user = this.databaseAccessor.GetTable<Users>().First(account => account.Id == validation.UserId);
            int siteId = user.SiteId ?? 0;

            if (string.IsNullOrEmpty(newApprovalPassword) || newApprovalPassword == loginPassword)
            {
                return new PasswordUpdateResult(
                    new HttpResponse(LoginPasswordManager.InvalidNewPasswordStatus, "510 - The approval password must not be empty or the same as the login password."),
                    false,
                    user.Id,
                    siteId);
            }

            new PasswordAccessor(this.databaseAccessor, this.userInfoFactory.GetPermissions(user.Id))
                .SetApprovalPassword(new ApprovalPasswordEncrypter(newApprovalPassword), false);

            return new PasswordUpdateResult(HttpResponse.GetSuccessResponse(), true, user.Id, siteId);
        }
    }
}
