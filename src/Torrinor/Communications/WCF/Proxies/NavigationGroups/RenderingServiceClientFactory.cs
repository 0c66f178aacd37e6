namespace Torrinor.Communications.WCF.Proxies.NavigationGroups
{
    /// <summary>
    /// Creates the clients of the navigation-group rendering service.
    /// </summary>
    public class RenderingServiceClientFactory : IRenderingServiceClientFactory
    {
        public RenderingServiceClient Get()
        {
            return new RenderingServiceClient();
        }
    }
}
