namespace Torrinor.Communications.WCF.NavigationGroups.RenderingService
{
    using System;
    using Torrinor.BusinessDomains.NavigationGroups.Rendering;
    using Torrinor.BusinessDomains.NavigationGroups.RenderingService;
    using Torrinor.Communications.WCF.Proxies.NavigationGroups;

    /// <summary>
    /// Reaches the rendering service for the text nodes of navigation groups through its client.
    /// </summary>
    public class TextNodeRenderingServiceAccessor : ITextNodeRenderingServiceAccessor
    {
        private readonly IRenderingServiceClientFactory clientFactory;

        /// <summary>
        /// Initializes a new instance of the <see cref="TextNodeRenderingServiceAccessor"/> class.
        /// </summary>
        /// <param name="clientFactory">
        /// Creates the clients of the rendering service.
        /// </param>
        public TextNodeRenderingServiceAccessor(IRenderingServiceClientFactory clientFactory)
        {
            this.clientFactory = clientFactory;
        }

        public ITextNodeRenderingContainer GetTextNodeRenderingData(int groupId, DateTime updatedSince)
        {
            using (RenderingServiceClient client = this.clientFactory.Get())
            {
                return client.GetTextNodeRenderingData(groupId, updatedSince);
            }
        }
    }
}
