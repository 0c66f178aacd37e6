/*
 * An MVC action filter that decides, before an action runs, whether the current user may reach the
 * site path and system named in the URL. It sets filterContext.Result to a redirect to login or to
 * a JSON error response to stop the action. It leaves the result unset to let the action continue.
 * Its collaborators are set through public setters and are read only inside the filter. The checks
 * run in a fixed order, and each one returns as soon as it blocks.
 */
using Torrinor.BusinessDomains.Users;
using Torrinor.BusinessDomains.Users.Permissions;
using Torrinor.WebView.WebApp.Response;
using RCWebViewDBLibrary.Components;
using System;
using System.Web.Mvc;

namespace Torrinor.MvcInfrastructure
{
    public sealed class SiteSystemAccessFilterAttribute : ActionFilterAttribute
    {
        public IAppUrl AppUrl { private get; set; }

        public ICurrentUserProvider CurrentUserProvider { private get; set; }

        public IUserInfoFactory UserInfoFactory { private get; set; }

        /// <summary>
        /// Returns null when the user holds any one of the listed permissions, which lets an
        /// admin-site action run. Otherwise it returns the 506 insufficient administration
        /// privileges response.
        /// </summary>
        public ActionResult AdminUserResponse(IUserPermissions userPermissions)
        {
            if (userPermissions.CanAccessWidget(Torrinor.BusinessDomains.Users.Permissions.Legacy.WidgetType.SYSTEMCONFIGURATION)
                || userPermissions.CanAccessWidget(Torrinor.BusinessDomains.Users.Permissions.Legacy.WidgetType.SERVER_GROUPS_LIST)
                || userPermissions.CanAccessWidget(Torrinor.BusinessDomains.Users.Permissions.Legacy.WidgetType.ATA_ADMINISTRATION)
                || userPermissions.CanAccessWidget(Torrinor.BusinessDomains.Users.Permissions.Legacy.WidgetType.BACNET_DEVICE)
                || userPermissions.CanAccessWidget(Torrinor.BusinessDomains.Users.Permissions.Legacy.WidgetType.EMAIL_CONFIGURATION)
                || userPermissions.TrendlogsAdminPermission()
                || userPermissions.CanAccessWidget(Torrinor.BusinessDomains.Users.Permissions.Legacy.WidgetType.EMAIL_NOTIFICATION)
                || userPermissions.CanAccessAnyWorksheet()
                || userPermissions.NotificationClassesAdminPermission())
            {
                return null;
            }
            else
            {
                return new JSONResult(HttpResponse.GetInsufficientAdministrationPrivilegesResponse());
            }
        }

        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            // A missing site path sends the user to the login URL; the other checks are skipped.
            if (string.IsNullOrEmpty(AppUrl.SitePath))
            {
                var loginUrl = RouteHelper.LoginUrlFromSiteSystem(AppUrl.SitePath, AppUrl.SystemId);
                filterContext.Result = new RedirectResult(loginUrl);
                return;
            }
            var userPermissions = GetCurrentUserPermissions();
            // No signed-in user, or no permissions for that user, gives a Forbidden JSON response
            // instead of a redirect.
            if (userPermissions == null)
            {
                filterContext.Result = new JSONResult(new ForbiddenResponse());
                return;
            }
            // On the admin site, only the administration permissions count; path and system access
            // are not checked.
            if (AppUrl.IsAdminSite)
            {
                filterContext.Result = AdminUserResponse(userPermissions);
                return;
            }
            var hasPathAccess = userPermissions.HasAccessToSitePath(AppUrl.SitePath);
            // Without path access, a user who is not public is refused outright. A public user
            // goes on to the next check.
            if (!hasPathAccess && !userPermissions.IsPublicUser)
            {
                filterContext.Result = new JSONResult(new ForbiddenResponse());
                return;
            }
            // A public user without path access and without the systems admin permission is
            // redirected to login. A public user who has systems admin gets through.
            if (!hasPathAccess && !userPermissions.SystemsAdminPermission())
            {
                var loginUrl = RouteHelper.LoginUrlFromSiteSystem(AppUrl.SitePath, AppUrl.SystemId);
                filterContext.Result = new RedirectResult(loginUrl);
                return;
            }
            // With no system id in the URL, site path access is enough and the action runs.
            if (string.IsNullOrEmpty(AppUrl.SystemId))
            {
                return;
            }
            // The system id string is converted to an int before the system access check.
            if (!userPermissions.CanUserAccessSystem(Convert.ToInt32(AppUrl.SystemId)))
            {
                var loginUrl = RouteHelper.LoginUrlFromSiteSystem(AppUrl.SitePath, AppUrl.SystemId);
                filterContext.Result = new RedirectResult(loginUrl);
            }
        }

        /// <summary>
        /// Returns null when there is no current user or when the factory returns no permissions
        /// for that user's id.
        /// </summary>
        private IUserPermissions GetCurrentUserPermissions()
        {
            var currentUser = CurrentUserProvider.GetCurrentUser();
            if (currentUser != null)
            {
                var userInfo = UserInfoFactory.GetPermissions(currentUser.Id);
                if (userInfo != null)
                {
                    return userInfo;
                }
            }

            return null;
        }
    }
}
