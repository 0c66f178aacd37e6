/*
 * Abstract base for password-change pages. Index logs the current user out, then fills the ViewBag
 * with the user id, a flag computed from the user's type, and licence details read from a Webview
 * object. Any exception during this is written to the database, and the view still renders.
 * CreateSession lets subclasses open a login session after a successful update. It does this by
 * delegating to a LoginCMDController that is given this controller's context, so it works on the
 * same request.
 */
using System;
using System.Web;
using System.Web.Mvc;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using RCWebViewDBLibrary.Components;
using RCWebViewDBLibrary.Components.Audit_Log;
using RCWebViewDBLibrary.Components.Audit_Log.Logging;
using RCWebViewDBLibrary.Components.User_Passwords;
using RCWebViewDBLibrary.Database_Accessors;
using Torrinor.BusinessDomains.Users.Permissions;
using Torrinor.WebApp.BootStrapper.Users;
using Torrinor.WebApp.MVCInfrastructure;


using System.Runtime.InteropServices;
using RCWebviewServiceLib;

namespace ActiveDirectoryLogin.Controllers.User_Login
{
   public abstract class PasswordUpdateController : BaseController
   {
      [HttpGet, AllowAnonymous]
      public ActionResult Index(int userId)
      {
         ForceLogout();
         
         try
         {
            ViewBag.userId = userId;

            using (var databaseAccessor = new DatabaseAccessProvider().Get())
            {
               // The flag is the string "true" only when UserType equals 1 << 1, that is 2. If
               // this line throws, the licence fields below are also left unset.
               ViewBag.isADGroupUser = new UserAccessor(databaseAccessor).GetUserById(userId).UserType == (1 << 1) ? "true" : "false";
            }
             
            // The licence object is created from the device service; if creation fails, the
            // exception is caught below and the page still renders without licence details.
            Webview pWeb = new Webview();

            if (pWeb != null)
            {
               string licname;
               int licpoints;
               DateTime licExpires;

               //Get our license information
               pWeb.GetLicenseInfo(out licname, out licpoints, out licExpires);
               ViewBag.CustomerName = licname;
               ViewBag.numPoints = licpoints.ToString();
               // The expiry date is formatted month first, e.g. 03/07/2025 for 7 March.
               ViewBag.expires = licExpires.ToString("MM/dd/yyyy");
            }
         }
         catch (Exception ex)
         {
            GeneralDBAccessor.InsertException(ex);
         }

         return View();
      }

      protected JObject CreateSession(int userId, string userName, string password)
      {
         // The helper controller is disposed when the using block ends, so the session JObject
         // must be fully built before returning.
         using (var controller = new LoginCMDController(UserInfoFactory, WebAppSessionFactory))
         {
            ((Controller)controller).ControllerContext = ControllerContext;
            var appUrl = new AppUrl(HttpContext.Request);
            var isSystemSelect = false;

            // Permissions are loaded through a separate DatabaseAccessProvider rather than a
            // caller's accessor.
            IUserPermissions permissions = new UserInfoFactory(new DatabaseAccessProvider())
               .GetPermissions(userId);

            var webAppSessionCreator = WebAppSessionFactory.GetFactory();

            return controller.CreateSession(
               userName, password,
               appUrl.SitePath, permissions,
               webAppSessionCreator, isSystemSelect, appUrl, 0
            );
         }
      }
   }
}
