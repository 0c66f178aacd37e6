/*
 * Checks a request's login, session, permissions and site before an action runs, returning null to
 * let the action proceed or a result that replaces it. On any failed check it forces a logout,
 * then answers ordinary requests with a redirect to the error page for the URL's site and AJAX
 * requests with a JSON forbidden response. On success it creates the request context for the
 * user's id before returning null.
 */
using Torrinor.BusinessDomains.Users.Permissions;
using Torrinor.WebApp.MVCInfrastructure;
using System;
using System.Web.Mvc;
using System.Web.Security;

namespace ActiveDirectoryLogin.MVC_Infrastructure.SessionValidation
{
    public class SessionValidator
    {
        public ActionResult SessionValidationResult(Controller controller, WebAppSession currentSession, IUserPermissions userPermissions)
        {
            var appUrl = new RCWebViewDBLibrary.Components.AppUrl(controller.Request);
            // && binds tighter than ||, so the site check is one whole alternative: a user who is
            // not a super admin, on a URL with a site id, fails when that id differs from the
            // user's own site, for example a user of site 4 opening a URL for site 5. A URL with
            // no site id skips this check.
            if (!controller.User.Identity.IsAuthenticated ||
                    currentSession == null ||
                        userPermissions == null ||
                            !currentSession.UserIdentity.IsSuperAdminUser() && appUrl.SiteId != null && currentSession.UserIdentity.SiteIdentity.Id != appUrl.SiteId)
            {
                ForceLogout(controller);

                if (!controller.Request.IsAjaxRequest())
                {
                    return new RedirectToRouteResult(new System.Web.Routing.RouteValueDictionary { { "action", "Index" }, { "controller", "Error" }, { "sitePath", appUrl.SitePath } });
                }

                return new Torrinor.MvcInfrastructure.JSONResult(new Torrinor.MvcInfrastructure.ForbiddenResponse());
            }

            RCWebViewDBLibrary.Components.HttpRequestContext.CreateContext(userPermissions.UserId, controller.HttpContext);
            return null;
        }

        /// <summary>
        /// Sign-out and session abandon run only for an authenticated user, while both cookies are
        /// expired for everyone. A failure of either step is wrapped in LogoutException and stored
        /// by the outer catch, which also skips every step after it, the cookies included.
        /// </summary>
        private void ForceLogout(Controller controller)
        {
            try
            {
                if (controller.User.Identity.IsAuthenticated)
                {
                    try
                    {
                        FormsAuthentication.SignOut();
                    }
                    catch (Exception e)
                    {
                        throw new LogoutException("Failed to sign out using \"FormsAuthentication.SignOut()\"", e);
                    }
                    try
                    {
                        controller.Session.Abandon();
                    }
                    catch (Exception e)
                    {
                        throw new LogoutException("Failed to abandon session", e);
                    }
                }

                // Overwriting the cookie with an empty value dated a year back makes the browser
                // delete it.
                var cookie1 = new System.Web.HttpCookie(System.Web.Security.FormsAuthentication.FormsCookieName, string.Empty)
                {
                    Expires = DateTime.Now.AddYears(-1)
                };
                controller.Response.Cookies.Add(cookie1);

                var cookie2 = new System.Web.HttpCookie("ASP.NET_RCWebView_SessionId", string.Empty)
                {
                    Expires = DateTime.Now.AddYears(-1)
                };
                controller.Response.Cookies.Add(cookie2);
            }
            catch (Exception ex)
            {
                RCWebViewDBLibrary.Database_Accessors.GeneralDBAccessor.InsertException(ex);
            }

        }
    }
}
