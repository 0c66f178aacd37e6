/*
 * Rejects with a JSON Forbidden response unless the data's site, taken from the controller's
 * SiteIdExtractor, is both the site in the request path and the user's own site. An admin path
 * skips the first test, and a user site id of 0 skips the second.
 */
using System;
using System.Web;
using System.Web.Mvc;
using RCWebViewDBLibrary.Database_Accessors;
using Torrinor.WebApp.MVCInfrastructure;

namespace Torrinor.MvcInfrastructure
{
    public sealed class SiteAccessFilterAttribute : FilterAttribute, IAuthorizationFilter
    {
        public void OnAuthorization(AuthorizationContext filterContext)
        {
            if (!UserCanAccessDataOnCurrentSite(filterContext))
            {
                filterContext.Result = new JSONResult(new ForbiddenResponse());
            }
        }

        /// <summary>
        /// Example: user site 0 with data site 5 gives true, user 3 with data 5 gives false, and a
        /// null data site always gives false.
        /// </summary>
        private bool CanUserAccessGroupsSite(int? datasSiteId, int usersSiteId)
        {
            return datasSiteId.HasValue &&
                   (usersSiteId == 0 || datasSiteId == usersSiteId);
        }

        private bool DataBelongsToCurrentSite(int? datasSiteId, HttpRequestBase request)
        {
            var appUrl = new RCWebViewDBLibrary.Components.AppUrl(request);

            // The comparison ignores case, so any casing of admin bypasses the lookup.
            if (!appUrl.SitePath.Equals("admin", StringComparison.OrdinalIgnoreCase))
            {
                return GeneralDBAccessor.GetSiteIdByPath(appUrl.SitePath) == datasSiteId;
            }

            return true;
        }

        private bool UserCanAccessDataOnCurrentSite(AuthorizationContext filterContext)
        {
            var controller = filterContext.Controller as ISupportsSiteAccessValidator;

            if (controller == null || controller.SiteIdExtractor == null)
            {
                return false;
            }

            var session = controller.SessionReader.GetUserInfoFromSession(controller.Session);
            if (session == null)
            {
                return false;
            }

            var groupsSiteId = controller.SiteIdExtractor.GetSiteIdFromAuthorizationContext(filterContext);
            var usersSiteId = session.UserIdentity.SiteIdentity.Id;

            // The database lookup in DataBelongsToCurrentSite runs first, even when the data site
            // id is null.
            return DataBelongsToCurrentSite(groupsSiteId, controller.Request) &&
                   CanUserAccessGroupsSite(groupsSiteId, usersSiteId);
        }
    }
}
