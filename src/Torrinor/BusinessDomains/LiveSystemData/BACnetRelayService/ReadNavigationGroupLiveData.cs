namespace Torrinor.BusinessDomains.LiveSystemData.BACnetRelayService
{
    using Torrinor.BusinessDomains.LiveSystemData;
    using Torrinor.BusinessDomains.NavigationGroupLiveData.DataConsumption;
    using Torrinor.Communications.WCF.Proxies.NavigationGroups;

    /// <summary>
    /// Reads the live data of navigation groups through the live-data service.
    /// </summary>
    public class ReadNavigationGroupLiveData : IReadNavigationGroupLiveData
    {
        private readonly INavigationGroupsLiveDataClientFactory clientFactory;

        /// <summary>
        /// Initializes a new instance of the <see cref="ReadNavigationGroupLiveData"/> class.
        /// </summary>
        /// <param name="clientFactory">
        /// Creates the clients of the live-data service.
        /// </param>
        public ReadNavigationGroupLiveData(INavigationGroupsLiveDataClientFactory clientFactory)
        {
            this.clientFactory = clientFactory;
        }

        public ILivePointData ReadPoint(int systemId, string mnemonic)
        {
            using (NavigationGroupsLiveDataClient client = this.clientFactory.Get())
            {
                return client.ReadPoint(systemId, mnemonic);
            }
        }
    }
}
