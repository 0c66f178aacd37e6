/*
 * Serves the login page. An authenticated user whose session user is not "public" is redirected to
 * the index route for the URL's site and system. Anyone else gets the Login view, with the license
 * customer, point count and expiry date put in ViewBag when the license lookup succeeds.
 */
using ActiveDirectoryLogin.Components;
using ActiveDirectoryLogin.Models;
using RCWebViewDBLibrary.Components;
using RCWebviewServiceLib;
using Torrinor.WebView.Core.Legacy;
using System;
using System.Web.Mvc;
using System.Web.SessionState;

namespace ActiveDirectoryLogin.Controllers.User_Login
{
    /// <summary>
    /// Read-only session state lets this action read Session["user"] but not change it.
    /// </summary>
    [SessionState(SessionStateBehavior.ReadOnly)]
    public class LoginController : Controller
    {
        private readonly IAppUrl appUrl;

        public LoginController(IAppUrl appUrl)
        {
            this.appUrl = appUrl;
        }

        [HttpGet, AllowAnonymous]
        public ActionResult Index(string content_id = "", string content_ses = "")
        {
            ActionResult result;
            var sessionUser = (string)Session["user"];
            // A session user named "public" in any letter case counts as not logged in, so that
            // user sees the login page.
            var publicUser = sessionUser != null && sessionUser.Equals("public", StringComparison.InvariantCultureIgnoreCase);

            if (User.Identity.IsAuthenticated && !publicUser)
            {
                string routeName = RouteConfig.IndexRouteFromSiteSystem(sitePath: appUrl.SitePath, systemId: appUrl.SystemId);
                result = RedirectToRoute(routeName);
            }
            else
            {
                Webview wvDataService;

                // If the license lookup throws, the error is logged and the view is shown without
                // the license values.
                try
                {
                    wvDataService = new Webview();
                    if (wvDataService != null)
                    {
                        wvDataService.GetLicenseInfo(out string CustomerName, out int numPoints, out DateTime expires);
                        ViewBag.CustomerName = CustomerName;
                        ViewBag.numPoints = numPoints.ToString();
                        ViewBag.expires = expires.ToString("MM/dd/yyyy");
                    }                       
                }
                catch (Exception webViewException)
                {
                    LegacyDataAccessor.InsertException(webViewException);
                }

                result = View(new Login());
            }
            return result;
        }
           
    }
}
