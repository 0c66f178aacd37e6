/*
 * Receives the audit log filter that AuditData deserializes from JSON. Only members marked
 * JsonProperty are read, so the Has... flags are computed rather than deserialized.
 */
using ActiveDirectoryLogin.Components.AuditLogging.ContextFiltering;
using Newtonsoft.Json;

namespace ActiveDirectoryLogin.Components.AuditLogging
{
	[JsonObject(MemberSerialization.OptIn)]
	internal class FilterParameters : IDateTimeParameters, IPropertyParameters, IContextFilterParameters, ISortParameters
	{
		[JsonProperty("logAction")]
		public string Action { get; set; }

		[JsonProperty("approvalUser")]
		public string ApprovalUser { get; set; }

		[JsonProperty("filterList")]
		public ObjectFilterItem[] ContextFilter { get; set; }

		[JsonProperty("datestampE")]
		public string DateIntervalEnd { get; set; }

		[JsonProperty("datestampS")]
		public string DateIntervalStart { get; set; }

		[JsonProperty("details")]
		public string Details { get; set; }

		/// <summary>
		/// An empty filter list still counts as a context filter; only a missing or null one does
		/// not.
		/// </summary>
		public bool HasContextFilter
		{
			get
			{
				return this.ContextFilter != null;
			}
		}

		public bool HasDateTimeParameters
		{
			get
			{
				// True when any one of the four date or time bounds is given, so a single
				// open-ended bound is enough.
				return !string.IsNullOrEmpty(this.DateIntervalStart) ||
				!string.IsNullOrEmpty(this.DateIntervalEnd) ||
				!string.IsNullOrEmpty(this.TimeIntervalStart) ||
				!string.IsNullOrEmpty(this.TimeIntervalEnd);
			}
		}

		public bool HasSortExpression
		{
			get
			{
				return !string.IsNullOrEmpty(this.SortExpression);
			}
		}

		[JsonProperty("ipAddress")]
		public string IPAddress { get; set; }

		[JsonProperty("pointName")]
		public string PointName { get; set; }

		[JsonProperty("reason")]
		public string Reason { get; set; }

		[JsonProperty("system")]
		public string SystemName { get; set; }

		[JsonProperty("timestampE")]
		public string TimeIntervalEnd { get; set; }

		[JsonProperty("timestampS")]
		public string TimeIntervalStart { get; set; }

		/// <summary>
		/// Stays 0 when the JSON has no timeZoneOffset key.
		/// </summary>
		[JsonProperty("timeZoneOffset")]
		public int TimeZoneOffset { get; set; }

		[JsonProperty("userLC")]
		public string UserName { get; set; }

		/// <summary>
		/// Used when the JSON has no sortExpression key; an explicit null or empty string makes
		/// HasSortExpression false.
		/// </summary>
		[JsonProperty("sortExpression")]
		public string SortExpression { get; set; } = "-time";

		public FilterParameters()
		{ }
	}
}
