/*
 * Lets a user change their login password without being signed in, either just changing it or also
 * opening a session with the new password. Both actions check the request's origin and decrypt
 * both passwords. LoginPasswordManager then applies the change, and its error result is returned
 * as JSON. A successful change is written to the audit log. Any exception becomes a 508 error
 * object and is stored in the database.
 */
namespace ActiveDirectoryLogin.Controllers.User_Login
{
    using System;
    using System.Web.Mvc;
    using Newtonsoft.Json.Linq;
    using RCWebViewDBLibrary.Components;
    using RCWebViewDBLibrary.Components.Audit_Log.Logging;
    using RCWebViewDBLibrary.Components.User_Passwords;
    using RCWebViewDBLibrary.Database_Accessors;

    [AllowAnonymous]
    public class UpdateLoginPasswordController : PasswordUpdateController
    {
        [HttpPost]
        public ActionResult UpdateLoginPassword(int userId, string loginPassword, string newPassword)
        {
            return ChangePassword(userId, loginPassword, newPassword, createSession: true);
        }

        [HttpPost]
        public ActionResult ChangeLoginPassword(int userId, string loginPassword, string newPassword)
        {
            return ChangePassword(userId, loginPassword, newPassword, createSession: false);
        }

        private ActionResult ChangePassword(int userId, string loginPassword, string newPassword, bool createSession)
        {
            // A cross-origin request gets back the status code and description already set on
            // Response, and no password work is done.
            if (!IsSameOrigin())
            {
                return new HttpStatusCodeResult(Response.StatusCode, Response.StatusDescription);
            }

            JObject response;
            try
            {
                UpdatePasswordParameters passwords = new UpdatePasswordParameters
                {
                    LoginPassword = GetDecryptedPassword(loginPassword),
                    NewPassword = GetDecryptedPassword(newPassword)
                };

                response = UpdatePassword(userId, passwords, createSession);
            }
            catch (Exception ex)
            {
                // A 508 status with the exception message is returned instead of an error page, so
                // the client always gets the same JSON shape.
                response = new JObject
                {
                    ["errStatus"] = 508,
                    ["errMsg"] = ex.Message
                };

                GeneralDBAccessor.InsertException(ex);
            }
            return GetFileStreamResult(response);
        }

        private void AuditLogPasswordUpdate(IDatabaseAccessor databaseAccessor, int userId, int siteId)
        {
            IAuditLogger auditLogger = new AuditLoggerProvider().GetLogger(databaseAccessor);
            IUserLogBuilder builder = new AuditLogBuilderFactoryProvider().Get().GetUserLogBuilder(databaseAccessor);
            builder.SetRequestInfo(Request.UserHostAddress, userId);

            // A site id of 0 or less is logged as no site; 5, for example, is logged as site 5.
            builder.PasswordUpdated(userId, siteId > 0 ? (int?)siteId : null);
            auditLogger.Log(builder.LogEntry);
        }

        #region Helpers

        private JObject UpdatePassword(int userId, UpdatePasswordParameters passwords, bool createSession)
        {
            using (var databaseAccessor = new DatabaseAccessProvider().Get())
            {
                UserAccessor userAccessor = new UserAccessor(databaseAccessor);
                // The account is resolved by looking up the username for userId; the manager works
                // on that username.
                string username = userAccessor.GetUsernameById(userId);

                AppUrl url = new AppUrl(HttpContext.Request);
                // The site path comes from the request URL, so the same user id can be checked
                // within the site the request came from.
                LoginPasswordManager accountManager = new LoginPasswordManager(UserInfoFactory, databaseAccessor, url.SitePath, username, passwords.LoginPassword, passwords.NewPassword);

                // The response starts from ErrorResult even on success, so the client reads the
                // status from the same fields in every case.
                JObject response = JObject.FromObject(accountManager.ErrorResult);

                if (accountManager.UpdateSuccessful)
                {
                    AuditLogPasswordUpdate(databaseAccessor, userId, accountManager.SiteId);
                    if (createSession)
                    {
                        // Only the create-session variant adds data, signing the user in with the
                        // password that was just set.
                        response["data"] = CreateSession(userId, username, passwords.NewPassword);
                    }
                }
                else if (accountManager.ErrorResult.StatusCode == 509 || accountManager.ErrorResult.StatusCode == 507)
                {
                    // Status codes 509 and 507 from the manager force a logout; every other
                    // failure only returns the error.
                    ForceLogout();
                }

                return response;
            }
        }

        #endregion
    }
}
