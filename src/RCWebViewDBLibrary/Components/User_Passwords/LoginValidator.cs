namespace RCWebViewDBLibrary.Components.User_Passwords
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using ActiveDirectoryLogin.Models;
    using ActiveDirectoryLogin.Models.Authentication;
    using RCWebViewDBLibrary.Database_Accessors;
    using RCWebViewDBLibrary.Database_Accessors.SiteSecurityOptions;
    using RCWebViewDBLibrary.Models;
    using Torrinor.BusinessDomains.Users;
    using Torrinor.WebView.WebApp.Response;

    /// <summary>
    /// Checks a user name and password for a login to a site. The account is the user with that
    /// name on the site (users of the "Admin" site have no site id) and is checked by its
    /// Users.UserType:
    /// <list type="bullet">
    /// <item>0, local account: the password against the stored login password hash.</item>
    /// <item>1, LDAP account: a bind to the directory with the name and password
    /// (<see cref="LdapAuthentication"/>, the domain as <see cref="Login.Domain"/> finds it).</item>
    /// <item>2, Active Directory group account: it is not logged in to by its own name. A name
    /// that is no account of the site is bound to the directory instead, and the user is let in
    /// to the site's group account named like one of the directory groups the user is a member
    /// of.</item>
    /// </list>
    /// Wrong passwords of an account count towards its lockout (<see cref="UserLockout"/>); a
    /// locked out account is refused with a <see cref="UserLockedOutError"/> before its password
    /// is checked. An unknown site, user or wrong password gives 410.
    /// </summary>
    public class LoginValidator
    {
        /// <summary>
        /// The path of the Admin site, which has no row in the Site table.
        /// </summary>
        private const string AdminSitePath = "Admin";

        private const int LdapUserType = 1;

        private const int DirectoryGroupUserType = 2;

        private const int InvalidCredentialsStatus = 410;

        private const string InvalidCredentialsMessage = "410 - Authentication Failed: Username or password was incorrect.";

        private readonly IUserInfoFactory userInfoFactory;

        private readonly IDatabaseAccessor databaseAccessor;

        private readonly string sitePath;

        private readonly string userName;

        private readonly string password;

        /// <summary>
        /// Initializes a new instance of the <see cref="LoginValidator"/> class.
        /// </summary>
        /// <param name="userInfoFactory">
        /// Gives the permissions of the account, through which its password is read.
        /// </param>
        /// <param name="databaseAccessor">
        /// The accessor of the main database; the caller owns it.
        /// </param>
        /// <param name="sitePath">
        /// The path of the site logged in to ("Admin" for the Admin site).
        /// </param>
        /// <param name="userName">
        /// The name the user entered.
        /// </param>
        /// <param name="password">
        /// The password the user entered.
        /// </param>
        public LoginValidator(IUserInfoFactory userInfoFactory, IDatabaseAccessor databaseAccessor, string sitePath, string userName, string password)
        {
            this.userInfoFactory = userInfoFactory;
            this.databaseAccessor = databaseAccessor;
            this.sitePath = sitePath;
            this.userName = userName;
            this.password = password ?? string.Empty;
        }

        /// <summary>
        /// Checks the user name and password.
        /// </summary>
        /// <returns>
        /// The outcome; on success the account's id, and whether the user came in through an
        /// Active Directory group account.
        /// </returns>
        public LoginValidationResult Validate()
        {
            if (string.IsNullOrWhiteSpace(this.userName))
            {
                return LoginValidator.Failed(new HttpResponse(LoginValidator.InvalidCredentialsStatus, "410 - Authentication Failed: A username is required."));
            }

            if (!this.TryGetSiteId(out int siteId))
            {
                return LoginValidator.Failed(LoginValidator.InvalidCredentials());
            }

            string name = this.userName;
            Users user = this.databaseAccessor.GetTable<Users>()
                .FirstOrDefault(account => account.UserID == name && (account.SiteId ?? 0) == siteId);

            return user != null
                ? this.ValidateAccount(user, siteId)
                : this.ValidateDirectoryGroupMember(siteId);
        }

        private static LoginValidationResult Failed(HttpResponse response)
        {
            return new LoginValidationResult(response, false, false, 0);
        }

        private static HttpResponse InvalidCredentials()
        {
            return new HttpResponse(LoginValidator.InvalidCredentialsStatus, LoginValidator.InvalidCredentialsMessage);
        }

        /// <summary>
        /// The site id of the path: 0 for the Admin site; false when no site has the path.
        /// </summary>
        private bool TryGetSiteId(out int siteId)
        {
            siteId = 0;
            if (string.Equals(this.sitePath, LoginValidator.AdminSitePath, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            string path = this.sitePath;
            Site site = path == null ? null : this.databaseAccessor.GetTable<Site>().FirstOrDefault(row => row.Path == path);
            if (site == null)
            {
                return false;
            }

            siteId = site.Id;
            return true;
        }

        private UserLockout GetLockout(Users user, int siteId)
        {
            SecurityOption securityOptions = new SecurityOptionsAccessor(this.databaseAccessor, siteId).GetSecurityOptions();

            return new UserLockout(this.databaseAccessor, user, securityOptions);
        }

        /// <summary>
        /// The login to the account named by the user.
        /// </summary>
        private LoginValidationResult ValidateAccount(Users user, int siteId)
        {
            UserLockout lockout = this.GetLockout(user, siteId);
            if (lockout.IsLockedOut())
            {
                return LoginValidator.Failed(new UserLockedOutError(lockout.RemainingLockedOutTime));
            }

            bool valid;
            switch (user.UserType)
            {
                case LoginValidator.LdapUserType:
                    valid = this.AuthenticateWithDirectory(out _);
                    break;

                case LoginValidator.DirectoryGroupUserType:
                    // A group account is reached through its members only, and its name alone
                    // counts no failed login against it.
                    return LoginValidator.Failed(LoginValidator.InvalidCredentials());

                default:
                    valid = new PasswordAccessor(this.databaseAccessor, this.userInfoFactory.GetPermissions(user.Id)).IsLoginPassword(this.password);
                    break;
            }

            if (valid)
            {
                return new LoginValidationResult(HttpResponse.GetSuccessResponse(), true, false, user.Id);
            }

            if (lockout.RegisterFailedAttempt())
            {
                return LoginValidator.Failed(new UserLockedOutError(lockout.RemainingLockedOutTime));
            }

            return LoginValidator.Failed(LoginValidator.InvalidCredentials());
        }

        /// <summary>
        /// The login of a directory user through the site's group account named like one of the
        /// user's directory groups (the first such account by id).
        /// </summary>
        private LoginValidationResult ValidateDirectoryGroupMember(int siteId)
        {
            List<Users> groupAccounts = this.databaseAccessor.GetTable<Users>()
                .Where(account => (account.SiteId ?? 0) == siteId && account.UserType == LoginValidator.DirectoryGroupUserType)
                .OrderBy(account => account.Id)
                .ToList();

            if (groupAccounts.Count == 0 || !this.AuthenticateWithDirectory(out string groups))
            {
                return LoginValidator.Failed(LoginValidator.InvalidCredentials());
            }

            var memberOf = new HashSet<string>(
                (groups ?? string.Empty).Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries),
                StringComparer.OrdinalIgnoreCase);

            Users groupAccount = groupAccounts.FirstOrDefault(account => memberOf.Contains(account.UserID));
            if (groupAccount == null)
            {
                return LoginValidator.Failed(LoginValidator.InvalidCredentials());
            }

            UserLockout lockout = this.GetLockout(groupAccount, siteId);
            if (lockout.IsLockedOut())
            {
                return LoginValidator.Failed(new UserLockedOutError(lockout.RemainingLockedOutTime));
            }

            return new LoginValidationResult(HttpResponse.GetSuccessResponse(), true, true, groupAccount.Id);
        }

        /// <summary>
        /// Binds to the directory with the user's name and password. The domain is the one of a
        /// name "user@domain", otherwise the directory's default naming context (RootDSE).
        /// </summary>
        /// <param name="groups">
        /// The names of the user's directory groups, each followed by '|'; null when the bind
        /// fails.
        /// </param>
        /// <returns>
        /// True when the directory accepts the name and password.
        /// </returns>
        private bool AuthenticateWithDirectory(out string groups)
        {
            groups = null;

            // An empty password would be an anonymous bind, which proves nothing.
            if (string.IsNullOrEmpty(this.password))
            {
                return false;
            }

            try
            {
                var login = new Login { Username = this.userName, Password = this.password };
                string domain = login.Domain;
                string accountName = this.userName.Split('@')[0];

                var ldapAuthentication = new LdapAuthentication("LDAP://" + domain);
                if (!ldapAuthentication.IsAuthenticated(domain, accountName, this.password))
                {
                    return false;
                }

                groups = ldapAuthentication.GetGroups();
                return true;
            }
            catch (Exception exception)
            {
                // A wrong password and an unreachable directory both end here.
                GeneralDBAccessor.InsertException(exception);
                return false;
            }
        }
    }
}
