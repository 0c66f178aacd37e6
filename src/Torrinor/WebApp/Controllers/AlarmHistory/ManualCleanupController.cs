/*
 * Starts manual alarm history cleanups and previews how many records a cleanup would remove. The
 * constructor builds a ManualCleanupServiceContainer for the request's site and user, with a
 * CleanupExecuter on top of it. CleanupNow returns a task ID, which the client then polls
 * CleanupTaskStatusController with.
 */
using ActiveDirectoryLogin.Controllers;

using Torrinor.BusinessDomains.AlarmHistory;
using Torrinor.BusinessDomains.AlarmHistory.Cleanup.Manual;
using Torrinor.BusinessDomains.Users.Permissions;
using Torrinor.MvcInfrastructure;
using Torrinor.WebApp.Components;
using Torrinor.WebApp.RequestModels.AlarmHistory;
using Torrinor.WebApp.ViewModels.AlarmHistory;

using System.Web.Mvc;
using System.Web.SessionState;

namespace Torrinor.WebApp.Controllers.AlarmHistory
{
	[SessionState(SessionStateBehavior.ReadOnly)]
	public class ManualCleanupController : BaseController
	{
		public ManualCleanupController(IRequestContext requestContext)
		{
			this.requestContext = requestContext;
			serviceContainer = new ManualCleanupServiceContainer(requestContext);
			cleanupExecuter = new CleanupExecuter(serviceContainer);
		}

		[UserPermissionAuthorize(AllPermissions.ClearAlarmsHistory)]
		[HttpPost]
		[SessionWithChangeApprovalValidationFilter]
		[HandleAlarmHistoryCleanupSystemAccessError]
		public ActionResult CleanupNow(
			[System.Web.Http.FromBody] ManualCleanupRequestParameters cleanupParameters,
			string changeReason)
		{
			// The change reason, client address and user ID are set on the audit logger before the
			// task starts, so the cleanup's audit entries can carry them.
			serviceContainer.AuditLogger.SetReason(changeReason);
			serviceContainer.AuditLogger.SetRequestInfo(Request.UserHostAddress, requestContext.UserId);

			string taskId = cleanupExecuter.StartManualCleanupTask(cleanupParameters.Systems, cleanupParameters.PurgeAge);
			var statusResponse = new CleanupStartStatus(taskId);
			return JsonResponse(statusResponse);
		}

		[HttpGet]
		public ActionResult GetRecordDeletedCount(ManualCleanupRequestParameters cleanupParameters)
		{
			// Only counts and starts nothing; the reply has the shape { count: n }.
			int count = cleanupExecuter.GetCleanupCount(cleanupParameters.Systems, cleanupParameters.PurgeAge);
			return JsonResponse(new { count });
		}

		private readonly IAlarmHistoryManualCleanupExecuter cleanupExecuter;
		private readonly IRequestContext requestContext;
		private readonly IManualCleanupServiceContainer serviceContainer;
	}
}
