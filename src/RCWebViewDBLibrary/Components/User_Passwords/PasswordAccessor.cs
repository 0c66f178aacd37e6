namespace RCWebViewDBLibrary.Components.User_Passwords
{
    using System;
    using System.Linq;
    using RCWebViewDBLibrary.Database_Accessors;
    using RCWebViewDBLibrary.Models;
    using Torrinor.BusinessDomains.Users.Permissions;

    /// <summary>
    /// Checks and sets the login and approval passwords of one user (the user the permissions
    /// are of), through the caller's database accessor.
    /// </summary>
    public class PasswordAccessor
    {
        private readonly IDatabaseAccessor databaseAccessor;

        private readonly IUserPermissions userPermissions;

        /// <summary>
        /// Initializes a new instance of the <see cref="PasswordAccessor"/> class.
        /// </summary>
        /// <param name="databaseAccessor">
        /// The accessor of the main database; the caller owns it.
        /// </param>
        /// <param name="userPermissions">
        /// The permissions of the user whose passwords are accessed.
        /// </param>
        public PasswordAccessor(IDatabaseAccessor databaseAccessor, IUserPermissions userPermissions)
        {
            this.databaseAccessor = databaseAccessor;
            this.userPermissions = userPermissions;
        }

        /// <summary>
        /// Gets the id of the user whose passwords are accessed; 0 without a user.
        /// </summary>
        public int UserId
        {
            get
            {
                return this.userPermissions?.UserId ?? 0;
            }
        }

        /// <summary>
        /// Whether the password is the user's login password. A user without a login password
        /// (or no user) matches none.
        /// </summary>
        /// <param name="loginPassword">
        /// The password in plain text.
        /// </param>
        /// <returns>
        /// True when it matches.
        /// </returns>
        public bool IsLoginPassword(string loginPassword)
        {
            Users user = this.FindUser();

            return user != null && new LoginPasswordEncrypter(loginPassword).PasswordsAreSame(user.LoginPasswordHash);
        }

        /// <summary>
        /// Whether the password is the user's approval password. A user without an approval
        /// password (or no user) matches none.
        /// </summary>
        /// <param name="approvalPassword">
        /// The password in plain text.
        /// </param>
        /// <returns>
        /// True when it matches.
        /// </returns>
        public bool IsApprovalPassword(string approvalPassword)
        {
            Users user = this.FindUser();

            return user != null && new ApprovalPasswordEncrypter(approvalPassword).PasswordsAreSame(user.ApprovalPasswordHash);
        }

        /// <summary>
        /// Stores the login password and whether the user must change it at the next login.
        /// </summary>
        /// <param name="loginPassword">
        /// The new login password.
        /// </param>
        /// <param name="forcePasswordReset">
        /// Whether the user must change it at the next login.
        /// </param>
        public void SetLoginPassword(LoginPasswordEncrypter loginPassword, bool forcePasswordReset)
        {
            Users user = this.GetUser();

            user.LoginPasswordHash = loginPassword.Hash;
            user.ForcePasswordReset = forcePasswordReset;

            this.databaseAccessor.SubmitChanges();
        }

        /// <summary>
        /// Stores the approval password and whether the user must change it at the next login.
        /// </summary>
        /// <param name="approvalPassword">
        /// The new approval password.
        /// </param>
        /// <param name="forceApprovalPasswordReset">
        /// Whether the user must change it at the next login.
        /// </param>
        public void SetApprovalPassword(ApprovalPasswordEncrypter approvalPassword, bool forceApprovalPasswordReset)
        {
            Users user = this.GetUser();

            user.ApprovalPasswordHash = approvalPassword.Hash;
            user.ForceApprovalPasswordReset = forceApprovalPasswordReset;

            this.databaseAccessor.SubmitChanges();
        }

        private Users FindUser()
        {
            int userId = this.UserId;

            return userId == 0 ? null : this.databaseAccessor.GetTable<Users>().FirstOrDefault(user => user.Id == userId);
        }

        private Users GetUser()
        {
            return this.FindUser() ?? throw new InvalidOperationException("The user whose password is set does not exist.");
        }
    }
}
