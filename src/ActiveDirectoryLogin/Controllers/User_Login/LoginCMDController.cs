/*
 * Runs a command-style login protocol through one anonymous GET endpoint that dispatches on cmd.
 * With cmd 5 it either hands out a fresh RSA public key, decrypts an encrypted credential string
 * and logs the user in, logs the user out, or redirects public visitors. The key request must come
 * before the login in the same session: GenerateRSAKey stores the private key in Session["login
 * hash"], and UserLogin reads it and removes it. A successful login runs CreateSession, which
 * fills session state, issues the auth cookie, works out the landing routes and writes an audit
 * entry. Replies are JSON bodies whose "code" or "errorStatus" tells the client the outcome.
 */
using ActiveDirectoryLogin.Components;
using Newtonsoft.Json.Linq;
using RCWebViewDBLibrary.Components;
using RCWebViewDBLibrary.Components.Audit_Log.Logging;
using RCWebViewDBLibrary.Components.User_Passwords;
using RCWebViewDBLibrary.Database_Accessors;
using RCWebViewDBLibrary.Database_Accessors.Login;
using RCWebViewDBLibrary.Database_Accessors.Site_Users;
using RCWebViewDBLibrary.Database_Accessors.SiteSecurityOptions;
using RCWebViewDBLibrary.Models;
using Torrinor.BusinessDomains.Users;
using Torrinor.BusinessDomains.Users.Permissions;
using Torrinor.CrossCuttingUtilities.Extensions;
using Torrinor.WebApp.MVCInfrastructure;
using Torrinor.WebView.Core.Legacy;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Web.Mvc;
using System.Web.Security;
using System.Xml;

namespace ActiveDirectoryLogin.Controllers.User_Login
{
    /// <summary>
    /// QueryAsync and QueryCompleted form the MVC async pair: the result QueryAsync puts in
    /// AsyncManager.Parameters["action"] arrives as QueryCompleted's action argument.
    /// </summary>
    public class LoginCMDController : BaseController
    {
        /// <summary>
        /// Used only to build the CredentialsValidator in UserLogin.
        /// </summary>
        private readonly IUserInfoFactory userInfoFactory;
        /// <summary>
        /// Passed on to CreateSession, which builds the app session stored in
        /// Session["ActiveSession"].
        /// </summary>
        private readonly WebAppSessionFactory webAppSessionFactory;
        /// <summary>
        /// Returns the server's Windows ANSI code page, which is sent to the client as regionCP
        /// after a login.
        /// </summary>
        [DllImport("kernel32.dll")]
        private static extern uint GetACP();

        public LoginCMDController(IUserInfoFactory userInfoFactory, WebAppSessionFactory webAppSessionFactory)
        {
            this.userInfoFactory = userInfoFactory;
            this.webAppSessionFactory = webAppSessionFactory;
        }

        // GET: /LoginCMD/
        public ActionResult Index()
        {
            // Returns nothing; the protocol runs through QueryAsync.
            return new EmptyResult();
        }

        [AcceptVerbs(HttpVerbs.Get)]
        [AllowAnonymous]
        public void QueryAsync(int cmd = -1, 
            string Public = "", 
            string login = "", 
            string logout = "",
            string noCache = "", 
            int cnt = 0, 
            string file = "", 
            string mask = "", 
            string xl = "", 
            string user = "",
            int quietlogin = 0)
        {                    
            // Every cmd except 5, including the default -1, needs an authenticated identity.
            // Otherwise the forms cookie is cleared and a 403 result is queued.
            if (cmd != 5 && !User.Identity.IsAuthenticated)
            {
                FormsAuthentication.SignOut();
                AsyncManager.Parameters["action"] = new HttpStatusCodeResult(403, "Session Invalid");
                return;
            }

            // An authenticated call with cmd -1 sets no action parameter at all.
            if (cmd != -1)
            {
                switch (cmd)
                {
                    // The checks inside cmd 5 run in order: login, then logout, then Public, with
                    // key generation as the fallback. A request carrying both login and logout is
                    // only treated as a login.
                    case 5:
                        if (!string.IsNullOrWhiteSpace(login))
                        {
                            AsyncManager.Parameters["action"] = UserLogin(login, cnt, quietlogin);
                            return;
                        }

                        if (!string.IsNullOrWhiteSpace(logout))
                        {
                            AsyncManager.Parameters["action"] = UserLogout();
                            return;
                        }

                        if (!string.IsNullOrWhiteSpace(Public))
                        {
                            AsyncManager.Parameters["action"] = RedirectToAction("Index", "Index");
                            return;
                        }

                        // A request without login, logout or Public asks for a new key pair to
                        // encrypt the next login with.
                        AsyncManager.Parameters["action"] = GenerateRSAKey();
                        return;
                    default:
                        // Any other authenticated cmd gets an empty response.
                        AsyncManager.Parameters["action"] = new EmptyResult();
                        break;
                }
            }
        }

        public ActionResult QueryCompleted(ActionResult action)
        {
            return action;
        }
        
        /// <summary>
        /// Builds the JSON reply for a user whose credentials have been validated. The checks run
        /// in order, and the first that matches decides the reply: user disabled (not checked on
        /// the Admin path), login password reset, approval password reset, no access to the URL's
        /// system, license (bypassed on the Admin path). Session["user"] and
        /// Session["ActiveSession"] are set before any check, so they are already filled when a
        /// refusal is returned. The reset branches return code 210 with routes to the reset pages
        /// in place of the normal payload.
        /// </summary>
        internal JObject CreateSession(string username, string password, string sitePath, IUserPermissions userPermissions, WebAppSessionFactory sessionFactory, bool isGroupUser, IAppUrl appUrl, int quietLogin, string signinUser = "")
        {
            var jsonResult = new JObject();

            Session["user"] = username;

            var siteId = 0;
            // siteId stays 0 for the admin site. Otherwise it is looked up from sitePath, which
            // was passed by ref to ValidateCredentials and may have been rewritten there.
            if (!this.IsAdminSitePath(appUrl)) {
                siteId = LegacyDataAccessor.GetSiteIdByPath(sitePath);
            }
            
            // displayName receives the name as the user typed it, which can differ from username
            // after validation rewrote it.
            var appSession = sessionFactory.CreateAppSession(username, siteId, isActiveDirectoryUser: isGroupUser, displayName: signinUser);
            Session["ActiveSession"] = appSession;

            var _user = GeneralDBAccessor.GetUser(siteId, username);

            // One accessor serves the reset checks, user settings, What's New lookup and audit
            // log. It is disposed on every return, including the early reset returns.
            using (var databaseAccessor = new DatabaseAccessProvider().Get())
            {
                // Disabled users are refused unless the site path is "Admin" in any letter case.
                if (!userPermissions.IsUserEnabled && !sitePath.Equals("Admin", StringComparison.OrdinalIgnoreCase))
                {
                    jsonResult["code"] = 503;
                    jsonResult["message"] = "<b>403 - Forbidden: User is not enabled.</b>";
                }
                else if(_user.NeedsLoginPasswordReset())
                {
                    // This return comes before the ticket cookie is issued, so a user needing a
                    // reset gets no auth cookie from this call.
                    return RedirectToResetPassword(sitePath, _user);
                }
                else if (UserNeedsApprovalPasswordReset(databaseAccessor, _user, password))
                {
                    return RedirectToApprovalPasswordUpdate(sitePath, _user);
                }
                else if(!string.IsNullOrEmpty(appUrl.SystemId) && !userPermissions.CanUserAccessSystem(Convert.ToInt32(appUrl.SystemId)))
                {
                   var system = LegacyDataAccessor.GetSystem(Convert.ToInt32(appUrl.SystemId));                   
                    jsonResult["code"] = 541;
                    jsonResult["message"] = "<b>403 - Forbidden: User does not have access privileges to system, <system>" + system.SystemName + "</system></b>";
                }
                else if (new Torrinor.WebView.Core.Legacy.LicenseUtilities.LicenseManager().CanLogin() || sitePath.Equals("Admin", StringComparison.CurrentCultureIgnoreCase))
                {
                    // The ticket is sent as a cookie, and its value is also kept in session as the
                    // MyControl CSRF token. If CreateTicket returns null, neither is set.
                    HttpCookie ticket = BaseController.CreateTicket(username);

                    if (ticket != null)
                    {
                        HttpContext.Response.Cookies.Add(ticket);

                        Session[MyControlCSRFToken] = ticket.Value;
                    }

                    
                    var defaultSystemId = string.Empty;
                    var myControlSystemId = string.Empty;

                    if (!(string.IsNullOrEmpty(appUrl.SystemId)) && userPermissions.CanUserAccessSystem(Convert.ToInt32(appUrl.SystemId)))
                    {
                        defaultSystemId = appUrl.SystemId;
                    }
                    

                    // On the admin site, or with no resolved site (siteId below 1), no system is
                    // chosen, so both the default and MyControl routes get an empty system id.
                    if (appUrl.IsAdminSite || siteId < 1)
                    {
                        defaultSystemId = string.Empty;
                    }
                    else
                    {
                        var currentUserInfo = GetCurrentUserSettings(databaseAccessor, appSession.UserIdentity.Id, siteId);

                        // The URL's system wins if the user can access it; otherwise the home
                        // group's system is used when its id is positive. Example: no SystemId in
                        // the URL and a home group with system 12 gives "12"; a home group with
                        // system 0 leaves the id empty.
                        if (!(string.IsNullOrEmpty(appUrl.SystemId)) && userPermissions.CanUserAccessSystem(Convert.ToInt32(appUrl.SystemId)))
                        {
                            defaultSystemId = appUrl.SystemId.ToString();                            
                        }
                        else if(currentUserInfo.HomeGroupDetails.SystemId > 0)
                        {
                            defaultSystemId = currentUserInfo.HomeGroupDetails.SystemId.ToString();
                        }
                        myControlSystemId = currentUserInfo.MyControlGroupDetails.SystemId.ToString();
                        // Holds the home group's system id as text, not a system name.
                        Session["SystemName"] = currentUserInfo.HomeGroupDetails.SystemId.ToString();
                    }

                    // Both routes share the application path prefix and the URL's site and differ
                    // only in the system id: the default system for routeURL, the MyControl
                    // group's system for myControlRouteURL.
                    string routeURL = ConfigHelperWV.GetUrlSitePath(HttpContext.Request.ApplicationPath) + RouteConfig.RouteFromSiteSystem(sitePath: appUrl.SitePath, systemId: defaultSystemId);
                    string myControlRouteURL = ConfigHelperWV.GetUrlSitePath(HttpContext.Request.ApplicationPath) + RouteConfig.RouteFromSiteSystem(sitePath: appUrl.SitePath, systemId: myControlSystemId);
                    string adminRouteURL = string.Empty;

                    // Only users with admin permissions get an admin route. The hash part comes
                    // from AdminHash, giving for example "/Admin/#sites" for a super admin.
                    if (userPermissions.AdminPermissions())
                    {
                        adminRouteURL = ConfigHelperWV.GetUrlSitePath(HttpContext.Request.ApplicationPath) + "/Admin/" + AdminHash(userPermissions: userPermissions);
                    }

                    var whatsNewAccessor = new WhatsNewAccessor(databaseAccessor);
                    var whatsNewVersion = whatsNewAccessor.GetVersion(appSession.UserIdentity.Id);

                    jsonResult["code"] = 210;
                    jsonResult["message"] = "210 Logged in.";
                    jsonResult["routeURL"] = routeURL;
                    jsonResult["myControlRouteURL"] = myControlRouteURL;
                    jsonResult["adminRouteURL"] = adminRouteURL;
                    jsonResult["quietLogin"] = quietLogin;
                    jsonResult["whatsNewOptOutVersion"] = whatsNewVersion;
                    // Each flag is "1" only when the app setting is exactly "1".
                    jsonResult["hideBACnetErrors"] = GetAppConfiguratationFlag("HideBACnetErrors");
                    jsonResult["hideBACnetFaultIcons"] = GetAppConfiguratationFlag("HideBACnetFaultIcons");

                    // If the native call fails, the error is logged and regionCP is left out, but
                    // the login still succeeds.
                    try
                    {
                        jsonResult["regionCP"] = GetACP();
                    }
                    catch (Exception exception)
                    {
                        LegacyDataAccessor.InsertException(exception);

                    }

                    // UserLogout reads this value later. A value of 1 suppresses both the login
                    // and the logout audit entries.
                    Session["quietlogin"] = quietLogin;
                    if (quietLogin != 1)
                    {
                        IAuditLogger auditLogger = new AuditLoggerProvider().GetLogger(databaseAccessor: databaseAccessor);
                        IUserAuthenticationLogBuilder logBuilder = new AuditLogBuilderFactoryProvider().Get().GetAuthenticationLogBuilder(databaseAccessor: databaseAccessor);
                        logBuilder.SetRequestInfo(sourceIp: Request.UserHostAddress, managingUserId: appSession.UserIdentity.Id);
                        logBuilder.UserLoggedIn(siteName: sitePath, userId: appSession.UserIdentity.Id, userName: appSession.UserIdentity.UserName);
                        auditLogger.Log(logBuilder.LogEntry);
                    }
                }
                else
                {
                    // Reached when the license check fails and the site path is not Admin.
                    jsonResult["code"] = 505;
                    jsonResult["message"] = "<b>403 - License Authentication Failed. </b><p>No license for this site or invalid license.  Please contact your RC-WebView administrator.</p>";
                }
                return jsonResult;
            }
        }

        /// <summary>
        /// Creates a 1024-bit key pair and keeps the private key XML in session for the next
        /// UserLogin; a new call replaces any unused earlier key. Only the public modulus (N) and
        /// exponent (V) are sent, as hex with the dashes removed. For example, bytes 0A FF become
        /// "0A-FF" and then "0AFF". The key JSON is put into "message" as a string, so the client
        /// has to parse it a second time.
        /// </summary>
        protected ActionResult GenerateRSAKey()
        {
            try
            {
                RSACryptoServiceProvider rsaProvider = new RSACryptoServiceProvider(1024);
                string privKey = rsaProvider.ToXmlString(true);
                string pubKey = rsaProvider.ToXmlString(false);
                JObject json = new JObject();
                XmlDocument pubKeyXml = new XmlDocument();
                pubKeyXml.LoadXml(pubKey);
                XmlNodeList xmlNodes = pubKeyXml.GetElementsByTagName("Modulus");
                if (xmlNodes.Count > 0)
                {
                    byte[] modulus = Convert.FromBase64String(xmlNodes[0].InnerXml);
                    json["N"] = BitConverter.ToString(modulus).Replace("-", "");
                }

                xmlNodes = pubKeyXml.GetElementsByTagName("Exponent");
                if (xmlNodes.Count > 0)
                {
                    byte[] exponent = Convert.FromBase64String(xmlNodes[0].InnerXml);
                    json["V"] = BitConverter.ToString(exponent).Replace("-", "");
                }

                string n_v = json.ToString();

                Session["login hash"] = privKey;

                return new FileStreamResult(new MemoryStream(((JObject)new JObject { ["code"] = 241, ["message"] = n_v }).ToString().GetBytes()), "application/json");
            }
            catch (Exception ex)
            {
                JObject jsonResult = new JObject();

                // Any failure is answered with code 403 and a generic message, while the details
                // go to the exception log.
                jsonResult["code"] = 403;
                jsonResult["message"] = "Unknown exception!";
                LegacyDataAccessor.InsertException(ex);

                return new FileStreamResult(new MemoryStream(jsonResult.ToString().GetBytes()), "application/json");
            }
        }

        protected ActionResult UserLogin(string login, int cnt, int quietlogin)
        {
            JObject jsonResult = new JObject();

            try
            {
                // With no stored key (none requested, or already used), the reply is 506.
                if (Session["login hash"] != null)
                {
                    var message = "500 - Internal Server Error: Unexpected Error";
                    var code = 500;
                    var siteId = 0;
                    var siteMappingPath = AppUrl.SitePath;

                    var credentialsValidator = new CredentialsValidator(userInfoFactory);

                    RSACryptoServiceProvider rsaProvider = new RSACryptoServiceProvider();
                    rsaProvider.FromXmlString((string)Session["login hash"]);
                    // The key is removed before decryption, so each key serves exactly one
                    // attempt, even a failed one.
                    Session.Remove("login hash");

                    byte[] encrypted = login.StringToByteArray();
                    byte[] decrypted = rsaProvider.Decrypt(encrypted, false);

                    string user_pass = System.Text.Encoding.UTF8.GetString(decrypted);
                    string username = HttpUtility.UrlDecode(user_pass.Substring(0, cnt));
                    string password = HttpUtility.UrlDecode(user_pass.Substring(cnt));
                    var signinUsername = username;

                    // ValidateCredentials may rewrite username and siteMappingPath, and on failure
                    // it fills message, code and the lockedOutTime value held in siteId. A null
                    // result, or one that is not a UserPermissions, counts as failure.
                    var userPermissions = credentialsValidator.ValidateCredentials(userName: ref username, password: password, workSite: ref siteMappingPath, lockedOutTime: ref siteId, errStr: ref message, errStatus: ref code) as UserPermissions;

                    if (userPermissions != null)
                    {
                        jsonResult = CreateSession(username, password, siteMappingPath, userPermissions, webAppSessionFactory, isGroupUser: credentialsValidator.IsGroupUser, appUrl: this.AppUrl, quietLogin: quietlogin, signinUser: signinUsername);
                    }
                    else
                    {
                        jsonResult["code"] = code;
                        jsonResult["message"] = "<b>" + message + "</b>";
                        // Carries the value returned through lockedOutTime.
                        jsonResult["data"] = siteId;
                    }                    
                }
                else
                {
                    jsonResult["code"] = 506;
                    jsonResult["message"] = "<b>500 - Internal Server Error: Could not get encryption key.</b>";
                }
            }
            catch (Exception ex)
            {
                jsonResult["code"] = 500;
                jsonResult["message"] = "<b>500 - Internal Server Error: Unexpected Error</b>";
                LegacyDataAccessor.InsertException(ex);
            }

            // Every outcome goes out as application/json with HTTP status 200; only the code field
            // tells them apart.
            return new FileStreamResult(new MemoryStream(jsonResult.ToString().GetBytes()), "application/json");
        }

        /// <summary>
        /// Works out the login page to send the client back to, logs alarms for each accessible
        /// system, writes an audit entry unless the login was quiet, and always calls ForceLogout.
        /// The reply carries errorStatus 211 on success or 513 with the exception message, plus
        /// loginURL.
        /// </summary>
        protected ActionResult UserLogout()
        {
            JObject jsonResult = new JObject();
            jsonResult["errorStatus"] = 508;
            jsonResult["errorMSG"] = "Unexpected error";
            int siteId = 0;
            if (CurrentUser != null)
            {
                siteId = CurrentUser.SiteIdentity.Id;
            }
            string terminalRedirectURL = string.Empty;
            string sitePath = string.Empty;
            // With a known site, SAML sessions return to "/LoginService" and all others to
            // "/Login".
            if (siteId > 0)
            {
                sitePath = LegacyDataAccessor.GetSitePath(siteId);
                bool samlSession = false;
                if (Session["SamlSession"] != null)
                {
                    samlSession = (bool)Session["SamlSession"];
                }
                if (samlSession)
                {
                    terminalRedirectURL = sitePath + "/LoginService";
                }
                else
                {
                    terminalRedirectURL = sitePath + "/Login";
                }
            }
            else if (siteId == 0)
            {
                sitePath = AppUrl.SitePath;
                terminalRedirectURL = sitePath + "/Login";
                if (Session.IsNewSession)
                {
                    HttpCookie loginCookie = new HttpCookie("login");
                    loginCookie["sitePath"] = terminalRedirectURL;
                    Response.Cookies.Add(loginCookie);
                }
                else
                {
                    if (Request.Cookies["login"] != null)
                    {
                        terminalRedirectURL = Request.Cookies["login"]["sitePath"];
                        Request.Cookies["login"].Expires = DateTime.Now.AddDays(-1);
                        Response.Cookies.Add(Request.Cookies["login"]);
                    }
                }
            }
            try
            {
                if (CurrentUser != null)
                {
                    RCWebviewServiceLib.Webview webviewService = new RCWebviewServiceLib.Webview();
                    int[] systemIds = LegacyDataAccessor.GetSystemAccessList(CurrentUser.Id, new int?());
                    foreach (var systemId in systemIds)
                    {
                        // Makes one call per system the user can access, passing the session's
                        // user name and session id.
                        webviewService.LogAlarmsForUser((string)Session["user"], systemId, Session.SessionID, 0);
                    }

                    // The logout is audited only when the session recorded a quietlogin value
                    // other than 1. A missing value skips the audit.
                    if (Session["quietlogin"] != null && (int)Session["quietlogin"] != 1)
                    {
                        using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
                        {
                            IAuditLogger auditLogger = new AuditLoggerProvider().GetLogger(databaseAccessor);
                            IUserAuthenticationLogBuilder logBuilder = new AuditLogBuilderFactoryProvider().Get().GetAuthenticationLogBuilder(databaseAccessor: databaseAccessor);
                            logBuilder.SetRequestInfo(sourceIp: Request.UserHostAddress, managingUserId: CurrentUser.Id);
                            logBuilder.UserLoggedOut(siteName: sitePath, userId: CurrentUser.Id, userName: CurrentUser.UserName);
                            auditLogger.Log(logBuilder.LogEntry);
                        }
                    }

                }
                jsonResult["errorStatus"] = 211;
                jsonResult["errorMSG"] = "Successful Logout";
            }
            catch (Exception ex)
            {
                jsonResult["errorStatus"] = 513;
                jsonResult["errorMSG"] = "RCWebViewService: " + ex.Message;
                LegacyDataAccessor.InsertException(ex);
            }

            // Runs after both success and error, so the session is ended in every case.
            ForceLogout();

            jsonResult["loginURL"] = terminalRedirectURL;
            return new FileStreamResult(new MemoryStream(jsonResult.ToString().GetBytes()), "application/json");
        }

        /// <summary>
        /// Picks the admin page's client-side hash, and the first matching permission wins. Example
        /// for site 4: systems plus users admin gives "#site?site=4", users admin alone gives
        /// "#users?site=4", and no matching permission gives an empty string.
        /// </summary>
        private string AdminHash(IUserPermissions userPermissions)
        {
            var route = string.Empty;
            if (userPermissions.IsSuperAdminUser)
            {
                route = "#sites";
            }
            else if (userPermissions.SystemsAdminPermission() && userPermissions.UsersAdminPermission())
            {
                route = "#site?site=" + userPermissions.SiteId().ToString();
            }
            else if (userPermissions.SystemsAdminPermission())
            {
                route = "#systems?site=" + userPermissions.SiteId().ToString();
            }
            else if (userPermissions.NavTreeAdminPermission())
            {
                route = "#trees?site=" + userPermissions.SiteId().ToString();
            }
            else if (userPermissions.EntSchedAdminPermission())
            {
                route = "#schedules?site=" + userPermissions.SiteId().ToString();
            }
            else if (userPermissions.NavGroupAdminPermission())
            {
                route = "#navGroups?site=" + userPermissions.SiteId().ToString();
            }
            else if (userPermissions.UsersAdminPermission())
            {
                route = "#users?site=" + userPermissions.SiteId().ToString();
            }
            else if (userPermissions.ReportsAdminPermission())
            {
                route = "#reporttemplates?site=" + userPermissions.SiteId().ToString();
            }
            return route;
        }

        /// <summary>
        /// Returns "1" only when the setting exists and equals "1". A missing setting or any other
        /// value gives "0".
        /// </summary>
        private string GetAppConfiguratationFlag(string appSetting) {

            var value = "0";

            if (ConfigurationManager.AppSettings[appSetting] != null) {             
                value = ConfigurationManager.AppSettings[appSetting] == "1" ? "1" : "0";
            }
            return value;
        }

        /// <summary>
        /// Filters the site's user list down to this one id and takes the first entry. First throws
        /// if the user is not in that site's list, and UserLogin turns that into a 500 reply.
        /// </summary>
        private UserListItem GetCurrentUserSettings(IDatabaseAccessor databaseAccessor, int userId, int siteId)
        {
            var filters = new UserFilters(new List<int> { }, null);
            filters.IncludeUserIds.Add(userId);

            var listAccessor = new SiteUsers(databaseAccessor, siteId, filters);
            var usersList = listAccessor.GetUserList();

            return usersList.First();
        }

        /// <summary>
        /// Builds absolute URLs using the request's scheme, host and port, with the base path
        /// forced to end in "/". Example: ApplicationPath "/app", site "North", page
        /// "/ResetPassword/", user 42 gives path "/app/North/ResetPassword/42" and admin path
        /// "/app/Admin/ResetPassword/42". Code 210 makes the client handle it like a login but land
        /// on that page.
        /// </summary>
        private JObject Redirect(string sitePath, Users user, string redirectPage)
        {
            var baseUrl = Request.ApplicationPath.EndsWith("/") ? Request.ApplicationPath : Request.ApplicationPath + "/";

            var uriBuilder = new UriBuilder(Request.Url.Scheme, Request.Url.Host, Request.Url.Port, baseUrl + sitePath + redirectPage + user.Id.ToString());
            var url = uriBuilder.ToString();

            uriBuilder.Path = baseUrl + "Admin" + redirectPage + user.Id.ToString();
            var adminRouteUrl = uriBuilder.ToString();

            return new JObject { ["code"] = 210, ["message"] = "210 Logged in.", ["routeURL"] = url, ["adminRouteURL"] = adminRouteUrl };
        }

        private JObject RedirectToApprovalPasswordUpdate(string sitePath, Users user)
        {
            return Redirect(sitePath, user, "/UpdateApprovalPassword/");
        }

        private JObject RedirectToResetPassword(string sitePath, Users user)
        {
            return Redirect(sitePath, user, "/ResetPassword/");
        }

        /// <summary>
        /// True when the user record says an approval password reset is needed. For admins, or when
        /// the site enforces change approval, it is also true when the login password matches the
        /// stored approval password hash, so the two must differ.
        /// </summary>
        private bool UserNeedsApprovalPasswordReset(IDatabaseAccessor databaseAccessor, Users user, string loginPassword)
        {
            var siteId = user.SiteId;
            var siteOptions = new UsersSecurityOptionsAccessor(databaseAccessor, siteId);
            var passwordReset = user.NeedsApprovalPasswordReset(siteOptions);

            if (!passwordReset)
            {
                if (user.IsAdmin || siteOptions.GetEnforceChangeApproval())
                {
                    var passwordHash = new ApprovalPasswordEncrypter(loginPassword);
                    passwordReset = passwordHash.PasswordsAreSame(user.ApprovalPasswordHash);                    
                }
            }

            return passwordReset;

        }
    }
}
