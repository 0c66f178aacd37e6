/*
 * Rejects a request with a JSON Forbidden response unless every check passes. The controller must
 * supply its session reader, site id extractor and change request validator, the session must hold
 * a user, and a site id must be found. Finally, the validator must approve that user's change
 * request for that site. The checks run in this order and stop at the first failure.
 */
using System.Web.Mvc;
using Torrinor.WebApp.MVCInfrastructure;

namespace Torrinor.MvcInfrastructure
{
    public sealed class ChangeApprovalAuthorizationFilterAttribute : FilterAttribute, IAuthorizationFilter
    {
        public void OnAuthorization(AuthorizationContext filterContext)
        {
            var controller = filterContext.Controller as ISupportsChangeApprovalAuthorizationFilterAttribute;

            // Checking the services first keeps the later calls from dereferencing null.
            if (controller == null || ControllerHasRequiredServices(controller) == false)
            {
                SetFilterResultAsForbidden(filterContext);
                return;
            }

            var session = controller.SessionReader.GetUserInfoFromSession(controller.Session);
            if (session == null)
            {
                SetFilterResultAsForbidden(filterContext);
                return;
            }

            var siteId = controller.SiteIdExtractor.GetSiteIdFromAuthorizationContext(filterContext);
            if (siteId == null)
            {
                SetFilterResultAsForbidden(filterContext);
                return;
            }

            if (controller.ChangeRequestValidator.IsChangeRequestApproved(session.UserIdentity.Id, siteId.Value,
                    filterContext.RequestContext.HttpContext) == false)
            {
                SetFilterResultAsForbidden(filterContext);
            }
        }

        private bool ControllerHasRequiredServices(ISupportsChangeApprovalAuthorizationFilterAttribute controller)
        {
            return controller.SiteIdExtractor != null && controller.ChangeRequestValidator != null &&
                   controller.SessionReader != null;
        }

        private void SetFilterResultAsForbidden(AuthorizationContext filterContext)
        {
            // JSONResult writes only the body, so the HTTP status stays unchanged and the 403 is
            // carried inside the JSON.
            filterContext.Result = new JSONResult(new ForbiddenResponse());
        }
    }
}
