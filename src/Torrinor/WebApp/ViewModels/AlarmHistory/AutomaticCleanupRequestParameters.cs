using System.Web.Mvc;
using Torrinor.BusinessDomains.AlarmHistory.Cleanup;
using Torrinor.MvcInfrastructure;

namespace Torrinor.WebApp.ViewModels.AlarmHistory
{
	using IAutomaticCleanupConfigInView = IAutomaticCleanupConfiguration;

	/// <summary>
	/// Bound also under the names the configuration is read under (CleanupConfigurationViewModel).
	/// </summary>
	[ModelBinder(typeof(AliasModelBinder))]
	public class AutomaticCleanupRequestParameters : IAutomaticCleanupConfigInView
	{
		public bool Enabled { get; set; }
		/// <summary>
		/// The aliases accept the names AutomaticCleanupParameters serializes to, so a client can
		/// post back the configuration it read.
		/// </summary>
		[BindAlias("purgeAge")]
		public int? PurgeAgeMonths { get; set; }
		[BindAlias("purgeTime")]
		public string PurgeTime24h { get; set; }
		/// <summary>
		/// SiteId has no alias and binds under its own name.
		/// </summary>
		public int SiteId { get; set; }
	}
}
