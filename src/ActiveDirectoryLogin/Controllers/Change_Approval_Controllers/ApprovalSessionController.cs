/*
 * Change-approval endpoints that confirm an approver before a protected change. One endpoint
 * checks an existing approval session against a hash of the request. The others validate a primary
 * or a secondary approver's password. Passwords arrive RSA-encrypted and are decrypted with the
 * private key kept in Session under "login hash", then HTML-decoded. The approval token and
 * request hash are shared through Session. A lockout logs the current user out.
 */
namespace ActiveDirectoryLogin.Controllers.Change_Approval_Controllers
{
    using System.Web.Mvc;
    using ActiveDirectoryLogin.Models.Change_Approval;
    using Torrinor.WebView.WebApp.Response;
    using RCWebViewDBLibrary.Components.Change_Approval;
    using RCWebViewDBLibrary.Components.User_Passwords;
    using RCWebViewDBLibrary.Database_Accessors;
    using RCWebViewDBLibrary.Database_Accessors.Change_Approval;
    using RCWebViewDBLibrary.Database_Accessors.SiteSecurityOptions;

    public class ApprovalSessionController : BaseController
    {
        /// <summary>
        /// The Session key names are shared by all three actions, so renaming one breaks reads and
        /// writes across them.
        /// </summary>
        private readonly string changeApprovalHashKey = "changeApprovalHash";
        private readonly string changeApprovalTokenKey = "changeApprovalToken";
        private readonly string sessionRSAKey = "login hash";

        [HttpPost]
        public ActionResult ValidatePrimaryApprovalSession(string requestData, int siteId)
        {
            // The status stays ApprovalRequired unless the validator accepts the session.
            var status = SessionStatus.ApprovalRequired;
            string sessionId = Session.SessionID;

            using (var databaseAccessor = new DatabaseAccessProvider().Get())
            {
                var securityAccessor = new SecurityOptionsAccessor(databaseAccessor, siteId);
                var approvalAccessor = new ApprovalAccessor(databaseAccessor, CurrentUser.Id);

                // The request is hashed with the validation type stored on the user's current
                // approval session, so the hash can be compared with the hash recorded when that
                // session was created.
                var requestHasher = new ApprovalHasher(requestData, (ValidationTypes)approvalAccessor.ApprovalSession.ValidationType);
                var sessionValidator = new ApprovalSessionValidator(securityAccessor, approvalAccessor, sessionId, requestHasher.Hash);

                if (sessionValidator.ValidSession)
                {
                    // A valid session refreshes the hash and token in Session for this request.
                    Session[changeApprovalHashKey] = requestHasher.Hash;
                    Session[changeApprovalTokenKey] = sessionValidator.ApprovalToken;
                    status = SessionStatus.ValidSession;
                }
            }

            string statusDescription = status == SessionStatus.ValidSession ? "Success" : "Not Authenticated";
            // The enum's numeric value is sent as the status code, with a matching text
            // description.
            HttpResponse response = new HttpResponse((int)status, statusDescription);

            return JsonResponse(response);
        }

        [HttpPost]
        public ActionResult ValidatePrimaryApprovalUser(string requestData, string encryptedPassword, int siteId, int validationType = 0)
        {
            using (var databaseAccessor = new DatabaseAccessProvider().Get())
            {
                // The default of 0 is cast straight to ValidationTypes; no range check is done
                // here.
                ValidationTypes vType = (ValidationTypes)validationType;

                string privateRSAKey = Session[sessionRSAKey] as string;
                var parameters = new SessionCreationParameters
                {
                    SessionId = Session.SessionID,
                    UserPermissions = UserPermissions,
                    ApprovalPassword = System.Web.HttpUtility.HtmlDecode(new Decrypter(privateRSAKey).Decrypt(encryptedPassword)),
                    SiteId = siteId,
                    RequestData = requestData,
                    ValidationType = vType
                };

                // ApprovalSessionCreator authenticates the approver and creates the session; its
                // token, hash, lockout flag and response are read below.
                var sessionManager = new ApprovalSessionCreator(UserInfoFactory, databaseAccessor, parameters);

                // The token and hash are stored whether or not validation succeeded, so each
                // attempt replaces the previous values with whatever the creator produced.
                Session[changeApprovalTokenKey] = sessionManager.ApprovalToken;
                Session[changeApprovalHashKey] = sessionManager.Hash;

                if (sessionManager.DidUserGetLockedOut)
                {
                    // Logs the user out but still returns the creator's JSON response, so the
                    // client learns the outcome.
                    ForceLogout();
                }

                return JsonResponse(sessionManager.HttpResponse);
            }
        }

        [HttpPost]
        public ActionResult ValidateSecondaryApprovalUser(string username, string encryptedPassword, int siteId)
        {
            // The password is decrypted before the database is opened, with the same Session key
            // as the primary approver's password.
            var decrypter = new Decrypter(Session[sessionRSAKey] as string);
            string password = System.Web.HttpUtility.HtmlDecode(decrypter.Decrypt(encryptedPassword));

            using (var databaseAccessor = new DatabaseAccessProvider().Get())
            {
                var usersAccessor = new UsersAccessor(databaseAccessor, siteId);
                var approvalAccessor = new SecondaryApprovalUserAccessor(usersAccessor, username);
                // The password is checked against the named secondary user's permissions and
                // lockout state, not the current user's.
                var passwordAccessor = new PasswordAccessor(databaseAccessor, UserInfoFactory.GetPermissions(approvalAccessor.UserId));

                var lockoutHandler = LockoutHandlerProvider.GetLockoutHandler(UserInfoFactory, databaseAccessor, siteId, approvalAccessor.UserId);
                var passwordAuthenticator = new ApprovalPasswordAuthenticator(lockoutHandler, passwordAccessor, password);

                var failedApprovalAttempts = new FailedSecondaryApprovalAttemptsAccessor();
                // Built for CurrentUser, the requesting user, and given the failed-attempts
                // accessor, so failed secondary attempts are tracked against the request.
                var floorSearchAccessor = new ApprovalAccessor(databaseAccessor, CurrentUser.Id, failedApprovalAttempts);

                var approvalAuthenticator = new SecondaryApprovalUserAuthenticator(approvalAccessor, passwordAuthenticator, floorSearchAccessor);

                if (approvalAuthenticator.DidUserGetLockedOut)
                {
                    // The approval token and hash are cleared before the forced logout, so no
                    // approval remains in Session after a lockout.
                    Session[changeApprovalTokenKey] = null;
                    Session[changeApprovalHashKey] = null;
                    ForceLogout();
                }

                return JsonResponse(approvalAuthenticator.HttpResponse);
            }
        }
    }
}
