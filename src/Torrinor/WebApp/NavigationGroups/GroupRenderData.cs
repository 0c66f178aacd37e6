/*
 * Pairs a group's node render data with a last-updated timestamp formatted as text for the client.
 */
namespace Torrinor.WebApp.NavigationGroups
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using Torrinor.BusinessDomains.NavigationGroups.NodeConfiguration;

	public class GroupRenderData
	{
		private static readonly DateTime UTCMin = DateTime.MinValue;

		public GroupRenderData(
            ICollection<NodeRenderData> nodes,
            DateTime lastUpdated)
		{
			this.Nodes = nodes;
			// DateTime.MinValue means there is no update time and becomes an empty string; other
			// values use a fixed 24-hour pattern under the invariant culture, so the text does not
			// vary with the server's locale.
			this.LastUpdated = lastUpdated != GroupRenderData.UTCMin ? lastUpdated.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) : String.Empty;
		}

		public string LastUpdated { get; }

		public ICollection<NodeRenderData> Nodes { get; }
    }
}
