namespace Torrinor.BusinessDomains.LiveSystemData.BACnetRelayService.Writing
{
    using System.Collections.Generic;
    using Torrinor.BusinessDomains.NavigationGroupLiveData.DataConsumption;
    using Torrinor.Communications.WCF.Proxies.NavigationGroups;

    /// <summary>
    /// Writes the live data of navigation groups through the live-data service.
    /// </summary>
    public class WriteNavigationGroupLiveData : IWriteNavigationGroupLiveData
    {
        private readonly INavigationGroupsLiveDataClientFactory clientFactory;

        /// <summary>
        /// Initializes a new instance of the <see cref="WriteNavigationGroupLiveData"/> class.
        /// </summary>
        /// <param name="clientFactory">
        /// Creates the clients of the live-data service.
        /// </param>
        public WriteNavigationGroupLiveData(INavigationGroupsLiveDataClientFactory clientFactory)
        {
            this.clientFactory = clientFactory;
        }

        public string WritePoint(int systemId, string mnemonic, string value, byte priority, int? timedOverride)
        {
            using (NavigationGroupsLiveDataClient client = this.clientFactory.Get())
            {
                return client.WritePoint(systemId, mnemonic, value, priority, timedOverride);
            }
        }

        public string RelinquishPriorities(int systemId, string mnemonic, IEnumerable<byte> priorities)
        {
            using (NavigationGroupsLiveDataClient client = this.clientFactory.Get())
            {
                return client.RelinquishPriorities(systemId, mnemonic, priorities);
            }
        }
    }
}
