namespace Torrinor.Communications.WCF.NavigationGroups.RenderingService
{
    using System.Collections.Generic;
    using Torrinor.BusinessDomains.NavigationGroups.Rendering;
    using Torrinor.BusinessDomains.NavigationGroups.RenderingService;
    using Torrinor.Communications.WCF.Proxies.NavigationGroups;

    /// <summary>
    /// Reaches the rendering service for the animation nodes of navigation groups through its client.
    /// </summary>
    public class AnimationNodeRenderingServiceAccessor : IAnimationNodeRenderingServiceAccessor
    {
        private readonly IRenderingServiceClientFactory clientFactory;

        /// <summary>
        /// Initializes a new instance of the <see cref="AnimationNodeRenderingServiceAccessor"/> class.
        /// </summary>
        /// <param name="clientFactory">
        /// Creates the clients of the rendering service.
        /// </param>
        public AnimationNodeRenderingServiceAccessor(IRenderingServiceClientFactory clientFactory)
        {
            this.clientFactory = clientFactory;
        }

        public IEnumerable<IAnimationNodeRendering> GetAnimationNodeRenderingData(int groupId)
        {
            using (RenderingServiceClient client = this.clientFactory.Get())
            {
                return client.GetAnimationNodeRenderingData(groupId);
            }
        }
    }
}
