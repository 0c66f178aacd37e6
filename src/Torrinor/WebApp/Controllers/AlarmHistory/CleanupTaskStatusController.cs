/*
 * Reports the progress of a manual alarm history cleanup task as JSON for polling clients. Each
 * call asks the status checker for the task's state and recounts the records still matching the
 * given systems and purge age. The table size is added only once the task is completed.
 */
using ActiveDirectoryLogin.Controllers;

using Torrinor.BusinessDomains.AlarmHistory.Cleanup.Manual;
using Torrinor.WebApp.RequestModels.AlarmHistory;
using Torrinor.WebApp.ViewModels.AlarmHistory;

using System.Web.Mvc;
using System.Web.SessionState;

namespace Torrinor.WebApp.Controllers.AlarmHistory
{
	using BusinessCleanupStatus = Torrinor.BusinessDomains.AlarmHistory.Cleanup.CleanupStatus;

	[SessionState(SessionStateBehavior.ReadOnly)]
	public class CleanupTaskStatusController : BaseController
	{
		public CleanupTaskStatusController(IAlarmHistoryCleanupStatusChecker statusChecker, IAlarmHistoryManualCleanupExecuter cleanupExecuter)
		{
			this.statusChecker = statusChecker;
			this.cleanupExecuter = cleanupExecuter;
		}

		[HttpGet]
		public ActionResult CheckCleanupStatus(CleanupProgressRequestParameters requestParameters)
		{
			BusinessCleanupStatus status = statusChecker.CheckCleanupStatus(requestParameters.TaskId);
			var statusResponse = new CleanupTaskStatus(status);
			// The count is recomputed on every poll from the request's systems and purge age, so
			// the client must send the same values it started the task with.
			statusResponse.RecordsToClean = cleanupExecuter.GetCleanupCount(requestParameters.Systems, requestParameters.PurgeAge);

			if (status == BusinessCleanupStatus.Completed)
			{
				statusResponse.HistorySize = new HistoryTableSize(statusChecker.GetTableSize());
			}

			return JsonResponse(statusResponse);
		}

		private readonly IAlarmHistoryManualCleanupExecuter cleanupExecuter;
		private readonly IAlarmHistoryCleanupStatusChecker statusChecker;
	}
}
