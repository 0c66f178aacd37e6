/*
 * Serves the automatic alarm-history cleanup settings of the request's site as JSON over GET and
 * PUT. Both actions take the site from IRequestContext, not from the caller. The PUT path
 * configures the shared service container's audit logger before it hands the settings to a
 * CleanupConfigurationManager built on that same container.
 */
using ActiveDirectoryLogin.Controllers;
using System.Web.Mvc;
using System.Web.SessionState;
using Torrinor.BusinessDomains.AlarmHistory.Cleanup;
using Torrinor.BusinessDomains.AlarmHistory.Cleanup.Automatic;
using Torrinor.MvcInfrastructure;
using Torrinor.WebApp.Components;
using Torrinor.WebApp.ViewModels.AlarmHistory;

namespace Torrinor.WebApp.Controllers.AlarmHistory
{
    /// <summary>
    /// Session state is only read here, so these requests don't hold the session for writing.
    /// </summary>
    [SessionState(SessionStateBehavior.ReadOnly)]
    public class CleanupConfigurationController : BaseController
    {
        private readonly ICleanupConfigurationManager configurationManager;
        private readonly IRequestContext requestContext;
        private readonly IAutomaticConfigurationServiceContainer serviceContainer;

        public CleanupConfigurationController(IAutomaticConfigurationServiceContainer serviceContainer, IRequestContext requestContext)
        {
            this.requestContext = requestContext;
            this.serviceContainer = serviceContainer;
            configurationManager = new CleanupConfigurationManager(serviceContainer);
        }

        [HttpGet]
        public ActionResult GetCleanupConfiguration()
        {
            var cleanupConfiguration = configurationManager.GetSitesCleanupConfiguration(requestContext.SiteId);

            return JsonResponse(new CleanupConfiguration(cleanupConfiguration));
        }

        [HttpPut]
        [SessionWithChangeApprovalValidationFilter]
        [HandleAlarmHistoryCleanupSystemAccessError]
        public ActionResult SetCleanupConfiguration([System.Web.Http.FromBody] AutomaticCleanupRequestParameters cleanupConfiguration, string changeReason)
        {
            // Whatever SiteId the request body carried is overwritten, so settings are saved for
            // the current request's site.
            cleanupConfiguration.SiteId = requestContext.SiteId;

            // Reason, client address and user id are set on the logger before the save, because
            // the manager was built from this same container and its logger.
            serviceContainer.AuditLogger.SetReason(changeReason);
            serviceContainer.AuditLogger.SetRequestInfo(Request.UserHostAddress, requestContext.UserId);

            configurationManager.SaveCleanupConfiguration(cleanupConfiguration);

            return SuccessResponse();
        }
    }
}
