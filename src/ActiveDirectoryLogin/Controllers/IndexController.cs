/*
 * Serves a site's main page to signed-in users, and otherwise falls back to an automatic "public"
 * login or a redirect to the site's login page. Index checks the forms identity first and then the
 * user info held in session. A session that is missing, or tied to another site for a user who is
 * not a super admin, goes to LoginPublicUser or has its cookies cleared and is redirected. On a
 * path without a trailing slash, GetSystem picks a system id from the URL or the user's home group
 * and the browser is redirected to that site/system route. On a slash-terminated path, the view is
 * rendered with site settings in ViewBag.
 */
using ActiveDirectoryLogin.Components;
using Newtonsoft.Json.Linq;
using RCWebViewDBLibrary.Components;
using RCWebViewDBLibrary.Database_Accessors;
using RCWebViewDBLibrary.Database_Accessors.Site_Users;
using RCWebViewDBLibrary.Database_Accessors.SiteSecurityOptions;
using RCWebViewDBLibrary.Models;
using Torrinor.BusinessDomains.Users;
using Torrinor.BusinessDomains.Users.Permissions;
using Torrinor.WebApp.MVCInfrastructure;
using Torrinor.WebView.Core.Legacy;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Mvc;
using System.Web.Security;

namespace ActiveDirectoryLogin.Controllers
{
    public class IndexController : Controller
    {
        private readonly ISessionReader sessionReader;

        private readonly WebAppSessionFactory webAppSessionFactory;

        private readonly ICurrentUserProvider currentUserProvider;

        private readonly IUserInfoFactory userInfoFactory;
        /// <summary>
        /// userInfoFactory supplies the permission sets that GetSystem checks access against, and
        /// webAppSessionFactory builds the session stored for public logins.
        /// </summary>
        public IndexController(       IUserInfoFactory userInfoFactory,       ISessionReader sessionReader, WebAppSessionFactory webAppSessionFactory, ICurrentUserProvider currentUserProvider)        {
            this.userInfoFactory = userInfoFactory;
            this.sessionReader = sessionReader;
            this.webAppSessionFactory = webAppSessionFactory;
            this.currentUserProvider = currentUserProvider;
        }

        /// <summary>
        /// Looks up a system's name by id and returns it as a JSON object with a single systemName
        /// property.
        /// </summary>
        [HttpGet]
        public ActionResult GetSystemName(int systemId)
        {
            var systemName = RCWebViewDBLibrary.Database_Accessors.GeneralDBAccessor.GetSystemName(systemId);
            JObject json = new JObject();
            json["systemName"] = systemName;
            // The JSON text is encoded as UTF-8 bytes in a memory stream and served with an
            // application/json content type.
            return new FileStreamResult(new System.IO.MemoryStream(Encoding.UTF8.GetBytes(json.ToString())), "application/json");
        }

        // GET: Index
        public ActionResult Index(string id = "")
        {
            // Stays an EmptyResult only if no branch assigns it; the stale-session branch below
            // sets result and falls through to the final return.
            ActionResult result = new EmptyResult();

            AppUrl appUrl = new AppUrl(this.HttpContext.Request);

            // Anonymous visitors get the public account when the site allows it; otherwise they go
            // to the login page for this site and system.
            if (User.Identity.IsAuthenticated == false)
            {
                if (LegacyDataAccessor.PublicUserEnabled(appUrl.SitePath))
                {
                    result = LoginPublicUser(appUrl);
                    return result;
                }
                else
                {
                    string loginPage = RouteHelper.LoginUrlFromSiteSystem(appUrl.SitePath, appUrl.SystemId);

                    return Redirect(loginPage);
                }
            }
            else
            {
               

                var sessionInfo = sessionReader.GetUserInfoFromSession(Session);

                // Session user info must exist and belong to the site named in the URL; super
                // admins pass for any site.
                if (sessionInfo == null
                   || (
                        !sessionInfo.UserIdentity.IsSuperAdminUser()
                        && sessionInfo.UserIdentity.SiteId() != appUrl.SiteId.Value
                    )
                )
                {
                    if (LegacyDataAccessor.PublicUserEnabled(appUrl.SitePath))
                    {
                        result = LoginPublicUser(appUrl);
                        return result;
                    }

                    // Expiring the forms authentication cookie a year in the past makes the
                    // browser drop it, so the old sign-in is not sent again.
                    HttpCookie formCookie = new HttpCookie(FormsAuthentication.FormsCookieName, string.Empty);
                    //remove the cookie
                    formCookie.Expires = DateTime.Now.AddYears(-1);
                    Response.Cookies.Add(formCookie);

                    // The site's own session id cookie is expired the same way before the redirect
                    // to login.
                    HttpCookie customCookie = new HttpCookie("ASP.NET_RCWebView_SessionId", string.Empty);
                    customCookie.Expires = DateTime.Now.AddYears(-1);
                    Response.Cookies.Add(customCookie);

                    string loginPage = RouteHelper.LoginUrlFromSiteSystem(appUrl.SitePath, appUrl.SystemId);

                    result = Redirect(loginPage);
                }
                else
                {
                    // A path without a trailing slash is redirected to the site/system route; only
                    // the slash-terminated form renders the view.
                    if (HttpContext.Request.CurrentExecutionFilePath.EndsWith("/") == false)
                    {
                        // The system is chosen with the current user's id, but the permissions are
                        // loaded for the session identity's id.
                        string page = GetSystem(currentUserProvider.GetCurrentUser().Id, appUrl, userInfoFactory.GetPermissions(sessionInfo.UserIdentity.Id));
                        string path = ConfigHelperWV.GetUrlSitePath(Request.ApplicationPath) + RouteConfig.RouteFromSiteSystem(appUrl.SitePath, page);
                        result = Redirect(path);
                        return result;
                    }

                    ViewBag.SiteId = LegacyDataAccessor.GetSiteIdByPath(appUrl.SitePath);

                    using (IDatabaseAccessor w = new DatabaseAccessProvider().Get())
                    {

                        SecurityOptionsAccessor lr = new SecurityOptionsAccessor(w, ViewBag.SiteId);

                        // Lower-cased so the view gets text such as "true" or "false" when the
                        // option is a boolean.
                        ViewBag.EnforceChangeApproval = lr.GetEnforceChangeApproval().ToString().ToLower();
                       
                    }

                    return View();
                }
            }

            return result;
        }

        /// <summary>
        /// Signs the request in as the fixed "public" account. It stores the user name and a new
        /// app session in Session, adds the forms ticket cookie when one is created, and redirects
        /// to a system chosen with the site's public-user permissions.
        /// </summary>
        public ActionResult LoginPublicUser(AppUrl appUrl)
        {
            ActionResult result = new EmptyResult();

            try
            {
                string publicUserUserName = "public";

                //If Public user is enabled, create session and logon
                Session["user"] = publicUserUserName;
             
              
                var session = this.webAppSessionFactory.CreateAppSession(publicUserUserName, appUrl.SiteId.Value, false, "");
                // The session is stored under "ActiveSession", and its identity id is used below
                // to pick the system.
                Session["ActiveSession"] = session;

                var ticket = BaseController.CreateTicket(publicUserUserName);
                if (ticket != null)
                {
                    this.HttpContext.Response.Cookies.Add(ticket);
                }

                var site = LegacyDataAccessor.GetSiteByPath(appUrl.SitePath);
                string page = GetSystem(session.UserIdentity.Id, appUrl, userInfoFactory.GetPublicUserPermissions(site.Id));
                string url = ConfigHelperWV.GetUrlSitePath(Request.ApplicationPath) + RouteConfig.RouteFromSiteSystem(appUrl.SitePath, page);
                result = Redirect(url);
            }
            catch (Exception ex)
            {
                // Any failure is logged to the database and the initial EmptyResult is returned,
                // so the caller sends an empty response instead of a redirect.
                GeneralDBAccessor.InsertException(ex);
            }

            return result;
        }

        /// <summary>
        /// Narrows the site's user list to a single user id; First() throws if that user is not
        /// among the site's users.
        /// </summary>
        private UserListItem GetCurrentUserSettings(IDatabaseAccessor databaseAccessor, int userId, int siteId)
        {
            UserFilters filters = new UserFilters(new List<int>(), null);
            filters.IncludeUserIds.Add(userId);

            UserListRequester userListRequester = new SiteUsers(databaseAccessor, siteId, filters);
            return userListRequester.GetUserList().First();
        }


        /// <summary>
        /// Returns the system id for the redirect: the URL's id when the user may access it, else
        /// the home group system, else an empty string. For example, URL system 7 that the user
        /// cannot open, with home group system 3, gives "3".
        /// </summary>
        private string GetSystem(int userId, AppUrl appUrl, IUserPermissions userPermissions)
        {
            int? defaultSystemId = null;
            // The home group lookup needs a positive site id; without one there is no default
            // system.
            if (appUrl.SiteId != null && appUrl.SiteId > 0)
            {
                using (var db = new RCWebViewDBLibrary.Database_Accessors.DatabaseAccessProvider().Get())
                {
                    UserListItem user = GetCurrentUserSettings(db, userId, appUrl.SiteId.Value);
                    if (user.HomeGroupDetails.SystemId > 0)
                    {
                        defaultSystemId = user.HomeGroupDetails.SystemId;
                        // Session["SystemName"] receives the home group system id as a string.
                        Session["SystemName"] = defaultSystemId.ToString();
                    }
                }
            }
            string systemId = string.Empty;
            // The URL's system id wins only when SystemIdToInt has a value and passes the
            // permission check.
            if (appUrl.SystemIdToInt != null && userPermissions.CanUserAccessSystem(appUrl.SystemIdToInt.Value))
            {
                systemId = appUrl.SystemId;
            }
            else if (defaultSystemId.HasValue)
            {
                systemId = defaultSystemId.Value.ToString();
            }

            return systemId;
        }
    }
}
