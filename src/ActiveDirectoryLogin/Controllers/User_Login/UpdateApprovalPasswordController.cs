/*
 * Three POST actions change a user's approval password. They differ only in whether a session is
 * created afterwards and whether the caller supplies the username. ChangePassword rejects requests
 * that fail the same-origin check, decrypts both passwords, resolves the username and site path,
 * and lets UpdatePassword ask ApprovalPasswordManager for the change. A successful update is
 * audit-logged and can return new session data, while status 509 or 507 forces a logout.
 * Exceptions become a 508 JSON body and are logged to the database.
 */
using System.Web;
using System.Web.Mvc;
using Newtonsoft.Json.Linq;
using RCWebViewDBLibrary.Components;
using RCWebViewDBLibrary.Components.Audit_Log.Logging;
using RCWebViewDBLibrary.Components.User_Passwords;
using RCWebViewDBLibrary.Database_Accessors;

namespace ActiveDirectoryLogin.Controllers.User_Login
{
   [AllowAnonymous]
   public class UpdateApprovalPasswordController : PasswordUpdateController
   {
      [HttpPost]
      public ActionResult ChangeApprovalPassword(int userId, string loginPassword, string newPassword)
      {
         return ChangePassword(userId, loginPassword, newPassword, createSession: false);
      }

      [HttpPost]
      public ActionResult UpdateADGroupUserApprovalPassword(int userId, string loginPassword, string newPassword, string username)
      {
         return ChangePassword(userId, loginPassword, newPassword, createSession: true, username);
      }

      [HttpPost]
      public ActionResult UpdateApprovalPassword(int userId, string loginPassword, string newPassword)
      {
         return ChangePassword(userId, loginPassword, newPassword, createSession: true);
      }

      /// <summary>
      /// The audit record uses the same user id both as the acting user and as the subject of the
      /// change.
      /// </summary>
      private void AuditLogPasswordUpdate(IDatabaseAccessor databaseAccessor, int userId, int siteId)
      {
         var logger = new AuditLoggerProvider().GetLogger(databaseAccessor);
         var logBuilder = new AuditLogBuilderFactoryProvider().Get().GetUserLogBuilder(databaseAccessor);
         logBuilder.SetRequestInfo(Request.UserHostAddress, userId);

         // A site id of zero or less is logged as null; for example, 0 becomes null and 4 stays 4.
         logBuilder.ApprovalPasswordUpdated(userId, siteId > 0 ? siteId : default(int?));
         logger.Log(logBuilder.LogEntry);
      }

      private ActionResult ChangePassword(int userId, string loginPassword, string newPassword, bool createSession, string username = null)
      {
         if(!IsSameOrigin())
         {
            // Returns early with whatever status code and description the response currently
            // carries, and writes no JSON body.
            return new HttpStatusCodeResult(Response.StatusCode, Response.StatusDescription);
         }

         JObject jsonResponse;
         try
         {
            using (var databaseAccessor = new DatabaseAccessProvider().Get())
            {
               // Decryption runs first. If it fails, the catch below turns the failure into a 508
               // response.
               var passwords = GetPlainTextPasswords(loginPassword, newPassword);

               // A username from the caller is used only when it is not blank; otherwise it is
               // looked up by user id.
               if(string.IsNullOrWhiteSpace(username))
               {
                  username = new UserAccessor(databaseAccessor).GetUsernameById(userId);
               }

               var appUrl = new AppUrl(HttpContext.Request);
               var sitePath = appUrl.SitePath;
               // When the request is on the admin site path and the user is not "admin" (compared
               // ignoring case), the user's own site name replaces the path. For example, path
               // "Admin" with user "jsmith" becomes jsmith's site name, while user "ADMIN" keeps
               // "admin".
               if( string.Equals(appUrl.SitePath, "admin", System.StringComparison.OrdinalIgnoreCase) 
                     && !string.Equals(username, "admin", System.StringComparison.OrdinalIgnoreCase))
               {
                  var siteId = new UserAccessor(databaseAccessor).GetSiteById(userId);

                  sitePath = new SiteAccessor(databaseAccessor).GetNameForId(siteId);
               }
               
               jsonResponse = UpdatePassword(
                  databaseAccessor, sitePath, username,
                  passwords.LoginPassword, passwords.NewPassword, createSession
               );
            }
         }
         catch (System.Exception ex)
         {
            // The exception message is sent to the client in errMsg.
            jsonResponse = new JObject
            {
               { "errStatus", 508 }, { "errMsg", ex.Message }
            };

            GeneralDBAccessor.InsertException(ex);
         }

         return GetFileStreamResult(jsonResponse);
      } 
      
      /// <summary>
      /// Both incoming values are passed through GetDecryptedPassword before they reach the
      /// password manager.
      /// </summary>
      private UpdatePasswordParameters GetPlainTextPasswords(string loginPassword, string newPassword)
      {
         return new UpdatePasswordParameters
         {
            LoginPassword = GetDecryptedPassword(loginPassword),
            NewPassword = GetDecryptedPassword(newPassword)
         };
      }
      
      private JObject UpdatePassword(IDatabaseAccessor databaseAccessor, string sitePath, string username, 
         string password, string newPassword, bool createSession)
      {
         var passwordResult = new ApprovalPasswordManager(UserInfoFactory, databaseAccessor)
            .TryUpdateApprovalPassword(sitePath, username, password, newPassword);

         // ErrorResult is serialized even on success, so every response body carries its fields.
         // "data" is added only when a session is created.
         var updateResult = JObject.FromObject(passwordResult.ErrorResult);
         if(passwordResult.UpdateSuccessful)
         {
            AuditLogPasswordUpdate(databaseAccessor, passwordResult.UserId, passwordResult.SiteId);

            if(createSession)
            {
               // The session uses the login password, because only the approval password was
               // changed.
               updateResult["data"] = CreateSession(passwordResult.UserId, username, password);
            }
         }
         else if(passwordResult.ErrorResult.StatusCode == 509 
            || passwordResult.ErrorResult.StatusCode == 507)
         {
            ForceLogout();
         }

         return updateResult;
      }
   }
}
