/*
 * Bind manual cleanup requests from JSON; the progress request adds a task ID to the same systems
 * and purge age used to start the cleanup.
 */
using Newtonsoft.Json;

using Torrinor.BusinessDomains.AlarmHistory.Cleanup;

namespace Torrinor.WebApp.RequestModels.AlarmHistory
{
	public class CleanupProgressRequestParameters : ManualCleanupRequestParameters
	{
		[JsonProperty("taskId")]
		public string TaskId { get; set; }
	}

	public class ManualCleanupRequestParameters : ICleanupParameters
	{
		[JsonProperty("purgeAge")]
		public int PurgeAge { get; set; }
		[JsonProperty("systems")]
		public int[] Systems { get; set; }
	}
}
