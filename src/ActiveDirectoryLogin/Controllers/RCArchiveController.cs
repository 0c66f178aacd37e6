/*
 * Serves archived runtime and thread-library data to GET requests as JSON. Each action looks up a
 * site id from the request's site path and works out a system id. It then builds an RCArchiveAJAX
 * model from the exception logger, site id and system id, and returns that model's result as a
 * JSON response that GET may fetch. When no system id is available, the action returns an empty
 * result instead of JSON.
 */
using ActiveDirectoryLogin.Models.RCArchive;
using RCWebViewDBLibrary.Components;
using RCWebViewDBLibrary.Components.Logger;
using System;
using System.Web;
using System.Web.Mvc;
using System.Web.SessionState;
using Torrinor.BusinessDomains.Users;
using Torrinor.BusinessDomains.Users.Permissions;
using Torrinor.MvcInfrastructure;
using Torrinor.WebApp.MVCInfrastructure;
using Torrinor.WebView.Core.Legacy;

namespace ActiveDirectoryLogin.Controllers
{
    [SessionState(SessionStateBehavior.ReadOnly)]
    public class RCArchiveController : Controller
    {
        private readonly IExceptionLogger exceptionLogger;

        private readonly ISessionReader sessionReader;
        private readonly IUserPermissions userPermissions;

        private readonly IAppUrl appUrl;
        public RCArchiveController(
            IExceptionLogger exceptionLogger,
            ICurrentUserProvider currentUserProvider,
            IUserInfoFactory userInfoFactory,
            ISessionReader sessionReader,
            IAppUrl inAppUrl
            )
        {
            this.exceptionLogger = exceptionLogger;
            // Permissions are resolved once, when the controller is built, from the user current
            // at that time.
            userPermissions = userInfoFactory.GetPermissions(currentUserProvider.GetCurrentUser());
            this.sessionReader = sessionReader;
            this.appUrl = inAppUrl;
        }

        [HttpGet]
        [SiteSystemAccessFilter]
        public ActionResult CheckForWebService()
        {
            // Stays an EmptyResult, so the response has no body, when the URL carries no system
            // id.
            ActionResult action = new EmptyResult();

            // A non-empty SystemId must be numeric, since Convert.ToInt32 throws on any other
            // text.
            if (!string.IsNullOrEmpty(appUrl.SystemId))
            {
                int siteId = LegacyDataAccessor.GetSiteIdByPath(this.appUrl.SitePath);

                var model = new RCArchiveAJAX(this.exceptionLogger, siteId, Convert.ToInt32(appUrl.SystemId));
                action = Json(model.CheckForWebService(), JsonRequestBehavior.AllowGet);
            }
            return action;
        }

        [HttpGet]
        [SiteSystemAccessFilter]
        public ActionResult GetPagedRuntimeData(string strMne, string dateStart, string dateEnd, int sampleSize)
        {
            ActionResult action = new EmptyResult();

            // Runtime data takes no system id parameter, so only the URL's system id can select
            // the system here.
            if (!string.IsNullOrEmpty(appUrl.SystemId))
            {
                int siteId = LegacyDataAccessor.GetSiteIdByPath(this.appUrl.SitePath);

                var model = new RCArchiveAJAX(this.exceptionLogger, siteId, Convert.ToInt32(appUrl.SystemId));
                action = Json(model.GetPagedRuntimeData(strMne, dateStart, dateEnd, sampleSize), JsonRequestBehavior.AllowGet);
            }            return action;
        }

        [HttpGet]
        [SiteSystemAccessFilter]
        public ActionResult GetPagedTLData(string strMne, string dateStart, string dateEnd, int sampleSize, int? systemId = default)
        {
            ActionResult action = new EmptyResult();
            
            // A systemId query value takes priority over the URL's. For example, systemId=7 with
            // URL system "3" queries system 7. With no parameter and an empty URL system id, the
            // action returns an empty result.
            if (!string.IsNullOrEmpty(appUrl.SystemId) || systemId.HasValue)
            {
                var id = systemId.HasValue ? systemId.Value : Convert.ToInt32(this.appUrl.SystemId);

                int siteId = LegacyDataAccessor.GetSiteIdByPath(this.appUrl.SitePath);

                var model = new RCArchiveAJAX(this.exceptionLogger, siteId, id);
                action = Json(model.GetPagedTLData(strMne, dateStart, dateEnd, sampleSize), JsonRequestBehavior.AllowGet);
            }
            return action;
        }

        [HttpGet]
        [SiteSystemAccessFilter]
        public ActionResult GetTotalRecords(string strMne, int? systemId = default)
        {
            ActionResult action = new EmptyResult();

            if (!string.IsNullOrEmpty(appUrl.SystemId) || systemId.HasValue)
            {
                // The URL's SystemId is only converted when no parameter was given, so in that
                // case a non-numeric URL value doesn't throw.
                var id = systemId.HasValue ? systemId.Value : Convert.ToInt32(this.appUrl.SystemId);

                int siteId = LegacyDataAccessor.GetSiteIdByPath(this.appUrl.SitePath);

                var model = new RCArchiveAJAX(this.exceptionLogger, siteId, id);
                action = Json(model.GetTotalRecords(strMne), JsonRequestBehavior.AllowGet);
            }
            return action;
        }
    }
}
