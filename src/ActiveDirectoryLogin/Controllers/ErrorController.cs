/*
 * Decides how to answer after a request fails. Errors raised by a controller whose name contains
 * "login" render the error view directly. Otherwise, a user who is not logged in, or a request
 * with no site path, goes to login; the user is signed in as the public account when the site
 * allows it. When routes are stale they are reloaded and the request is replayed, one resource
 * path gets an empty response, and AJAX calls get JSON carrying the exception message. Anything
 * else gets the error view, and any exception in Index falls back to a login redirect built from
 * the current AppUrl.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.Mvc.Ajax;
using System.Web.UI;
using ActiveDirectoryLogin.Components;
using RCWebViewDBLibrary;
using RCWebViewDBLibrary.Components;
using RCWebViewDBLibrary.Database_Accessors;
using RCWebViewDBLibrary.Database_Accessors.Site_Users;
using RCWebViewDBLibrary.Models;
using Torrinor.BusinessDomains.Users;
using Torrinor.BusinessDomains.Users.Permissions;
using Torrinor.WebApp.MVCInfrastructure;
using Torrinor.WebView.Core.Legacy;

namespace ActiveDirectoryLogin.Controllers
{
    [AllowAnonymous]
    public class ErrorController : BaseController
    {
        /// <summary>
        /// Used only by LoginPublicUser, to read what the public account may access on a site.
        /// </summary>
        private readonly IUserInfoFactory userInfoFactory;

        public ErrorController(IUserInfoFactory userInfoFactory)
        {
            this.userInfoFactory = userInfoFactory;
        }

        public ActionResult GetRedirectToSiteOrSystem(string sitePath, string systemName)
        {
            var routeToAccess = RouteHelper.LoginUrlFromSiteSystem(sitePath, systemName);
            return Redirect(routeToAccess);
        }

        public ActionResult NotFound()
        {
            return new HttpNotFoundResult();
        }

        public ActionResult Index(string sitePath)
        {
            ActionResult returnResult;

            try
            {
                HandleErrorInfo handleErrorInfo = null;
                // ViewData.Model holds a HandleErrorInfo only when MVC error handling routed the
                // request here; on a direct request it is null, and the later null-conditional
                // checks then skip the exception details.
                var existingHandleErrorInfo = ViewData.Model as HandleErrorInfo;
                if (existingHandleErrorInfo != null)
                    handleErrorInfo = existingHandleErrorInfo;

                // ToLower makes the match case-insensitive. The view is rendered here instead of
                // redirecting to login, which would send the user back to the controller that just
                // failed.
                if (handleErrorInfo != null && handleErrorInfo.ControllerName.ToLower().Contains("login"))
                    return View();

                // Branch order matters: the login check runs first, so route reloading and AJAX
                // handling only ever apply to logged-in users whose AppUrl has a site path.
                if (!IsUserLoggedIn() || String.IsNullOrEmpty(AppUrl?.SitePath))
                {
                    returnResult = GetRedirectToLoginPage(sitePath);
                }
                else if (MvcApplication.RoutesNeedReloading())
                {
                    MvcApplication.ReloadRoutes();
                    // Redirecting to the same raw URL makes the browser retry the original request
                    // against the freshly loaded route table.
                    returnResult = Redirect(HttpContext.Request.RawUrl);
                }
                else if (Request.CurrentExecutionFilePath.IndexOf("torrinor/_group/resources/html/undefined",
                    StringComparison.InvariantCultureIgnoreCase) != -1)
                {
                    // The fragment may appear anywhere in the path, in any case, for this branch
                    // to apply.
                    returnResult = new EmptyResult();
                }
                else if (Request.IsAjaxRequest())
                {
                    object jsonResult = new { };

                    // With no HandleErrorInfo or no exception, the client receives an empty JSON
                    // object.
                    if (handleErrorInfo?.Exception != null)
                    {
                        // When there is an inner exception, only the inner message string is
                        // sent; otherwise only the outer message string is sent.
                        if (handleErrorInfo.Exception.InnerException != null)
                        {
                            jsonResult = new
                            {
                                exception = handleErrorInfo.Exception.InnerException.Message
                            };
                        }
                        else
                        {
                            jsonResult = new
                            {
                                exception = handleErrorInfo.Exception.Message
                            };
                        }
                    }

                    returnResult = new Torrinor.MvcInfrastructure.JSONResult(jsonResult);
                }
                else
                {
                    returnResult = View();
                }
            }
            catch (Exception)
            {
                // Passing null makes GetRedirectToLoginPage use the controller's own AppUrl
                // instead of the sitePath argument.
                returnResult = GetRedirectToLoginPage(null);
            }

            return returnResult;
        }

        /// <summary>
        /// Signs the request in as the fixed "public" account: it stores the name and a new app
        /// session in Session, and adds an auth cookie when CreateTicket returns one. appUrl.SiteId
        /// must have a value because it is read when the session is created. Any exception leaves
        /// the result as EmptyResult.
        /// </summary>
        public ActionResult LoginPublicUser(IAppUrl appUrl)
        {
            ActionResult result = new EmptyResult();

            try
            {
                const string username = "public";

                Session["user"] = username;
                var session = WebAppSessionFactory.CreateAppSession(username, appUrl.SiteId.Value, false, "");
                Session["ActiveSession"] = session;

                var ticket = CreateTicket(username);
                if (ticket != null)
                    HttpContext.Response.Cookies.Add(ticket);

                int? systemId = null;
                // The home-group system is looked up only for a positive site id; a home system id
                // of 0 or less leaves systemId null.
                if (appUrl.SiteId != null && appUrl.SiteId > 0)
                {
                    var currentUser =
                        GetCurrentUserSettings(GetDatabaseAccessor(), session.UserIdentity.Id, appUrl.SiteId.Value);
                    if (currentUser.HomeGroupDetails.SystemId > 0)
                    {
                        systemId = currentUser.HomeGroupDetails.SystemId;
                        Session["SystemName"] = systemId.ToString();
                    }
                }

                var systemToAccess = string.Empty;
                var userPermissions = userInfoFactory.GetPublicUserPermissions(appUrl.SiteId.Value);
                // If the URL names system 5 and public permissions allow it, "5" is used;
                // otherwise a home system 3 gives "3"; with neither, the string stays empty.
                if (appUrl.SystemIdToInt != null && userPermissions.CanUserAccessSystem(appUrl.SystemIdToInt.Value))
                    systemToAccess = appUrl.SystemId;
                else if (systemId != null) systemToAccess = systemId.Value.ToString();

                // The application's site path prefix is prepended to the route built from the site
                // path and the chosen system.
                var routeToAccess = ActiveDirectoryLogin.Components.ConfigHelperWV.GetUrlSitePath(Request.ApplicationPath) +
                                    RouteConfig.RouteFromSiteSystem(appUrl.SitePath, systemToAccess);
                result = Redirect(routeToAccess);
            }
            catch (Exception)
            {
            }

            return result;
        }

        /// <summary>
        /// Filters the site's user list down to the single user id and takes the first row; First
        /// throws when the user is not listed, and LoginPublicUser's catch turns that into an
        /// EmptyResult.
        /// </summary>
        private UserListItem GetCurrentUserSettings(IDatabaseAccessor databaseAccessor, int userId, int siteId)
        {
            var filters = new UserFilters(new List<int>(), null);
            filters.IncludeUserIds.Add(userId);
            return new SiteUsers(databaseAccessor, siteId, filters).GetUserList().First();
        }

        /// <summary>
        /// Given a URL, a site with the public user enabled logs in as public, and any other site
        /// redirects to the login URL for that URL's site and system. Given null, the current
        /// AppUrl's values are used, and those may be null.
        /// </summary>
        private ActionResult GetRedirectToLoginPage(string fromUrl)
        {
            ActionResult result;

            if (fromUrl != null)
            {
                var appUrl = new AppUrl(fromUrl, fromUrl);
                if (LegacyDataAccessor.PublicUserEnabled(appUrl.SitePath))
                {
                    result = LoginPublicUser(appUrl);
                }
                else
                {
                    result = GetRedirectToSiteOrSystem(appUrl.SitePath, appUrl.SystemId);
                }
            }
            else
            {
                result = GetRedirectToSiteOrSystem(AppUrl?.SitePath, AppUrl?.SystemId);
            }
            return result;
        }

        private bool IsUserLoggedIn()
        {
            // Both an authenticated identity and an existing user session are required.
            return IsUserAuthenticated() && DoesUserSessionExists();
        }
    }
}
