/*
 * Shape the JSON replies for starting a cleanup and for polling it. The task status is sent as the
 * enum's integer value, and historySize stays null unless the caller sets it.
 */
using Newtonsoft.Json;

using Torrinor.BusinessDomains.AlarmHistory.Cleanup;

namespace Torrinor.WebApp.ViewModels.AlarmHistory
{
	using BusinessCleanupStatus = BusinessDomains.AlarmHistory.Cleanup.CleanupStatus;

	public class CleanupStartStatus
	{
		public CleanupStartStatus(string taskId)
		{
			TaskId = taskId;
		}

		[JsonProperty("taskId")]
		public string TaskId { get; }
	}

	public class CleanupTaskStatus
	{
		public CleanupTaskStatus(BusinessCleanupStatus status)
		{
			OperationStatus = (int)status;
		}

		[JsonProperty("operationStatus")]
		public int OperationStatus { get; set; }
		[JsonProperty("historySize")]
		public HistoryTableSize HistorySize { get; set; }
		[JsonProperty("recordsToClean")]
		public long RecordsToClean { get; set; }
	}
}
