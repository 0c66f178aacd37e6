namespace Torrinor.Communications.WCF.Proxies.NavigationGroups
{
    /// <summary>
    /// Creates the clients of the navigation-group live-data service.
    /// </summary>
    public interface INavigationGroupsLiveDataClientFactory
    {
        /// <summary>
        /// A new client; the caller disposes it.
        /// </summary>
        NavigationGroupsLiveDataClient Get();
    }
}
