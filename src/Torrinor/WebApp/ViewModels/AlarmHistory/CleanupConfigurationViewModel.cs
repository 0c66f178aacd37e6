/*
 * Turns the business cleanup configuration into JSON-ready view models. CleanupConfiguration
 * copies the automatic settings, the table size and the permitted systems into the small types
 * below. Each of those copies its fields from the matching business interface, and the
 * JsonProperty names set the wire format.
 */
using Newtonsoft.Json;

using Torrinor.BusinessDomains.AlarmHistory;
using Torrinor.BusinessDomains.AlarmHistory.Cleanup;

using System.Linq;

namespace Torrinor.WebApp.ViewModels.AlarmHistory
{
	using IAutomaticCleanupConfigOutView = IAutomaticCleanupConfiguration;

	public class CleanupConfiguration
	{
		public CleanupConfiguration(BusinessDomains.AlarmHistory.Cleanup.ICleanupConfiguration source)
		{
			// Without automatic settings, AutomaticConfig stays null and is serialized as null.
			if (source.AutomaticConfig is not null)
			{
				AutomaticConfig = new AutomaticCleanupParameters(source.AutomaticConfig);
			}
			HistorySize = new HistoryTableSize(source.HistorySize);
			IAlarmHistorySystemInfo[] systems = 
				source.PermittedSystems
				.Select(sys => new SystemInfo(sys))
				.ToArray();
			PermittedSystems = systems;
		}

		[JsonProperty("automaticConfig")]
		public AutomaticCleanupParameters AutomaticConfig { get; }
		[JsonProperty("historySize")]
		public IHistorySize HistorySize { get; }
		[JsonProperty("permittedSystems")]
		public IAlarmHistorySystemInfo[] PermittedSystems { get; }
	}

	public class AutomaticCleanupParameters : IAutomaticCleanupConfigOutView
	{
		public AutomaticCleanupParameters(IAutomaticCleanupConfigOutView source)
		{
			Enabled = source.Enabled;
			PurgeAgeMonths = source.PurgeAgeMonths;
			PurgeTime24h = source.PurgeTime24h;
		}

		[JsonProperty("enabled")]
		public bool Enabled { get; set; }
		/// <summary>
		/// The wire names purgeAge and purgeTime match the BindAlias names on
		/// AutomaticCleanupRequestParameters, so values read here can be posted back under the same
		/// names.
		/// </summary>
		[JsonProperty("purgeAge")]
		public int? PurgeAgeMonths { get; set; }
		[JsonProperty("purgeTime")]
		public string PurgeTime24h { get; set; }

		/// <summary>
		/// Left out of the JSON output.
		/// </summary>
		[JsonIgnore]
		public int SiteId { get; }
	}

	public class HistoryTableSize : IHistorySize
	{
		/// <summary>
		/// The parameterless constructor leaves both numbers at 0.
		/// </summary>
		public HistoryTableSize() { }
		public HistoryTableSize(IHistorySize source)
		{
			DataSizeKB = source.DataSizeKB;
			RecordCount = source.RecordCount;
		}
		[JsonProperty("dataSize")]
		public int DataSizeKB { get; set; }
		[JsonProperty("recordCount")]
		public int RecordCount { get; set; }
	}

	public class SystemInfo : IAlarmHistorySystemInfo
	{
		public SystemInfo(IAlarmHistorySystemInfo source)
		{
			Id = source.Id;
			SystemName = source.SystemName;
		}

		[JsonProperty("id")]
		public int Id { get; }
		[JsonProperty("name")]
		public string SystemName { get; }
	}
}
