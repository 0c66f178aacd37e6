namespace Torrinor.BusinessDomains.LiveSystemData.BACnetRelayService.Writing
{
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
    }
}
