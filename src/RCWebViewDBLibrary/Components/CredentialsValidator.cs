namespace RCWebViewDBLibrary.Components
{
    using System;
    using System.Linq;
    using RCWebViewDBLibrary.Components.User_Passwords;
    using RCWebViewDBLibrary.Database_Accessors;
    using RCWebViewDBLibrary.Models;
    using Torrinor.BusinessDomains.Users;
    using Torrinor.BusinessDomains.Users.Permissions;

    /// <summary>
    /// Validates the users credentials for valid login.
    /// </summary>
    public class CredentialsValidator
    {
        private readonly IUserInfoFactory userInfoFactory;

        /// <summary>
        /// Initializes a new instance of the <see cref="CredentialsValidator"/> class.
        /// </summary>
        /// <param name="userInfoFactory">
        /// Gets the user info factory used to get the password policy check.
        /// </param>
        public CredentialsValidator(IUserInfoFactory userInfoFactory)
        {
            this.userInfoFactory = userInfoFactory;
        }

        /// <summary>
        /// Gets or sets a value indicating whether the user logged in via AD group.
        /// </summary>
        public bool IsGroupUser { get; set; }

        /// <summary>
        /// Validate the user credentials.
        /// </summary>
        /// <param name="userName"> The user's login name. </param>
        /// <param name="password"> The user's password. </param>
        /// <param name="workSite"> The site the user is logging into. </param>
        /// <param name="lockedOutTime"> The remaining time before the user can login again. </param>
        /// <param name="errStr"> Error message. </param>
        /// <param name="errStatus"> HTTP Error code. </param>
        /// <returns> Whether the user can log in successfully or not. </returns>
        public IUserPermissions ValidateCredentials(
            ref string userName,
            string password,
            ref string workSite,
            ref int lockedOutTime,
            ref string errStr,
            ref int errStatus)
        {
            // Returns the user's permissions on success and null otherwise. The error text, status
            // and lockout time are passed back through the ref parameters.
            var valid = false;
            IUserPermissions result = null;

            try
            {
                string work_Site = workSite;

                // Logging in to the "Admin" site skips the system access check below. A null
                // workSite throws here and is reported as a 500 by the catch.
                bool isAdmin = work_Site.Equals("Admin", StringComparison.OrdinalIgnoreCase);

                // Set defaults before validation
                errStatus = 410;
                errStr = "410 - Authentication Failed: Username or password was incorrect.";

                UserNode siteUser = null;

                using (var db = new DatabaseAccessProvider().Get())
                {
                    LoginValidationResult validationResult = new LoginValidator(this.userInfoFactory, db, work_Site, userName, password)
                                                        .Validate();

                    // The validator's status code always replaces the 410 default. Its message
                    // replaces the default text only when it is not null.
                    errStr = validationResult.HttpResponse.Message ?? errStr;
                    errStatus = validationResult.HttpResponse.StatusCode;

                    if (validationResult.HttpResponse is UserLockedOutError lockedOutError)
                    {
                        // Returns before any user lookup. If the validator gives no remaining
                        // time, the lockout time is reported as 0.
                        lockedOutTime = lockedOutError.RemainingLockedOutTime ?? 0;

                        // Locked Out Error here.
                        return null;
                    }
                    else if (validationResult.CredentialsValid)
                    {
                        this.IsGroupUser = validationResult.LoggedInViaADGroup;

                        // Get user node so we can check user needs/rights and set errors before continuing
                        siteUser = this.GetUserNode(validationResult.UserId);

                        if (validationResult.LoggedInViaADGroup)
                        {
                            // An AD group login replaces the entered name with the stored user id,
                            // so the caller continues with the account name from the database.
                            userName = siteUser.UserId;
                        }
                    }

                    // GetUserNode returns null when the user row is missing or the query throws,
                    // and that also fails the login.
                    valid = validationResult.CredentialsValid && siteUser != null;
                }

                if (!valid)
                {
                    return null;
                }

                // Users other than the admin need access to the system they are redirected to.
                if (!isAdmin)
                {
                    // The user named "admin" skips the access check on every site.
                    if (!siteUser.IsAdmin)
                    {
                        int? systemRedirect = siteUser.GetSystemRedirect();

                        string groupRedirect = siteUser.GetHomeGroup();

                        // Validate information before loading default page
                        (valid, errStatus, errStr)
                            = this.UserHasAccessToDesiredPage(systemRedirect, groupRedirect, siteUser.CanUserAccessSystem);
                    }
                }

                if (valid)
                {
                    // Successfully entered a valid password and page information
                    errStatus = 200;
                    errStr = "Success";

                    // The failed-attempt counter and lockout are reset before permissions are
                    // loaded. A failure there is only logged and does not stop the login.
                    this.UserSuccessfulLogin(siteUser.Id);

                    result = this.userInfoFactory.GetPermissions(siteUser.Id);
                }
                else
                {
                    result = null;
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged and reported as a 500 with the exception message. In
                // that case the method returns null unless permissions were already assigned.
                GeneralDBAccessor.InsertException(ex);

                // Just report exception and prevent crash
                errStatus = 500;
                errStr = ex.Message;
                valid = false;
            }

            return result;
        }

        private UserNode GetUserNode(int userId)
        {
            UserNode result = null;
            try
            {
                using (AdminConfigDataContext db = new DatabaseAccessProvider().Get().Database)
                {
                    Users siteUser = db.GetTable<Users>().Where(user => user.Id == userId).FirstOrDefault();

                    if (siteUser != null)
                    {
                        Site site = db.GetTable<Site>().Where(st => st.Id == siteUser.SiteId).FirstOrDefault();

                        if (site != null)
                        {
                            result = new UserNode(
                                    siteUser,
                                    site.Id,
                                    site.SiteName,
                                    site.Path);
                        }
                        else
                        {
                            // A user with no matching site row gets site id 0 and the name and
                            // path "Admin".
                            result = new UserNode(siteUser, 0, "Admin", "Admin");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                GeneralDBAccessor.InsertException(ex);

            }

            return result;
        }

        /// <summary>
        /// Denies access (541) only when both a system redirect and a home group are set and the
        /// user cannot reach that system. For example, redirect 5 with group "G" and assigned
        /// systems [3] gives 541.
        /// </summary>
        private (bool ok, int httpCode, string statusDescription) UserHasAccessToDesiredPage(
                    int? systemRedirect,
                    string groupRedirect,
                    Func<int, bool> canUserAccessSystem)
        {
            (bool ok, int httpCode, string statusDescription) result = (true, 0, string.Empty);

            if (systemRedirect != null && !string.IsNullOrEmpty(groupRedirect)
                && !canUserAccessSystem(systemRedirect.Value))
            {
                result.httpCode = 541;
                result.statusDescription = "Forbidden: User does not have access privileges to system, <system>" + systemRedirect + "</system>.";
                result.ok = false;
            }
            else if (string.IsNullOrEmpty(groupRedirect))
            {
                result.httpCode = 502;
                result.statusDescription = "502 : Unable to find home group.";
                result.ok = true;
            }
            else
            {
                result.ok = true;
                result.httpCode = 0;
                result.statusDescription = string.Empty;
            }

            return result;
        }

        private void UserSuccessfulLogin(int userId)
        {
            try
            {
                using (AdminConfigDataContext db = new DatabaseAccessProvider().Get().Database)
                {
                    // SingleOrDefault throws when more than one row has this id. That exception is
                    // logged by the catch below.
                    Users siteUser = db.GetTable<Users>().Where(users => users.Id == userId).SingleOrDefault();

                    // reset security settings
                    siteUser.FailedLoginAttempts = 0;
                    siteUser.LockedOutTime = null;

                    db.GetTable<Users>().Context.SubmitChanges();
                }
            }
            catch (Exception ex)
            {
                GeneralDBAccessor.InsertException(ex);
            }
        }
    }
}
