namespace Torrinor.Communications.WCF.Proxies.NavigationGroups
{
    /// <summary>
    /// Creates the clients of the navigation-group rendering service.
    /// </summary>
    public interface IRenderingServiceClientFactory
    {
        /// <summary>
        /// A new client; the caller disposes it.
        /// </summary>
        RenderingServiceClient Get();
    }
}
