namespace Torrinor.Communications.WCF.NavigationGroups.RenderingService
{
    using Torrinor.BusinessDomains.NavigationGroups.RenderingService;
    using Torrinor.Communications.WCF.Proxies.NavigationGroups;

    /// <summary>
    /// Notifies the rendering service of the events of navigation groups through its client.
    /// </summary>
    public class NotifyNavigationGroupEvents : INotifyNavigationGroupEvents
    {
        private readonly IRenderingServiceClientFactory clientFactory;

        /// <summary>
        /// Initializes a new instance of the <see cref="NotifyNavigationGroupEvents"/> class.
        /// </summary>
        /// <param name="clientFactory">
        /// Creates the clients of the rendering service.
        /// </param>
        public NotifyNavigationGroupEvents(IRenderingServiceClientFactory clientFactory)
        {
            this.clientFactory = clientFactory;
        }

        public void DeleteNavGroup(int navGroupId)
        {
            using (RenderingServiceClient client = this.clientFactory.Get())
            {
                client.DeleteNavGroup(navGroupId);
            }
        }
    }
}
