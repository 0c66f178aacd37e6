/*
 * Restricts alarm history to BACnet rows of one system whose MainController equals the device id;
 * the predicate is added to the IQueryable and the data context argument is unused.
 */
namespace ActiveDirectoryLogin.Components.AlarmHistoryFiltering

{
	using RCWebViewDBLibrary.Models;
	using System.Linq;
	internal class BACnetDeviceFilter : IDeviceFilter
	{
		private readonly int deviceId;

		private readonly int systemId;

		internal BACnetDeviceFilter(int systemId, int deviceId)
		{
			this.systemId = systemId;
			this.deviceId = deviceId;
		}

		public IQueryable<AlarmHistory> ApplyQuery(IQueryable<AlarmHistory> historyEntries, AdminConfigDataContext db)
		{
			return historyEntries.Where(ah =>
				ah.BACnet == true &&
				ah.SystemId == this.systemId &&
				ah.MainController == this.deviceId);
		}
	}
}
