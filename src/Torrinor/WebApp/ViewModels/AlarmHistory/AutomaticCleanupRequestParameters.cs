using Torrinor.BusinessDomains.AlarmHistory.Cleanup;

namespace Torrinor.WebApp.ViewModels.AlarmHistory
{
	using IAutomaticCleanupConfigInView = IAutomaticCleanupConfiguration;

	public class AutomaticCleanupRequestParameters : IAutomaticCleanupConfigInView
	{
		public bool Enabled { get; set; }
		public int? PurgeAgeMonths { get; set; }
		public string PurgeTime24h { get; set; }
		public int SiteId { get; set; }
	}
}
