namespace Torrinor.Communications.WCF.Proxies.NavigationGroups
{
    /// <summary>
    /// Creates the clients of the navigation-group live-data service.
    /// </summary>
    public class NavigationGroupsLiveDataClientFactory : INavigationGroupsLiveDataClientFactory
    {
        public NavigationGroupsLiveDataClient Get()
        {
            return new NavigationGroupsLiveDataClient();
        }
    }
}
