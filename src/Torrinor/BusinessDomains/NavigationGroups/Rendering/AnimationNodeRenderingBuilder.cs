namespace Torrinor.BusinessDomains.NavigationGroups.Rendering
{
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;
    using Torrinor.BusinessDomains.NavigationGroups.RenderingService;

    /// <summary>
    /// Builds the rendering data of the animation nodes of navigation groups through the rendering
    /// service.
    /// </summary>
    public class AnimationNodeRenderingBuilder : IAnimationNodeRenderingBuilder
    {
        private readonly IAnimationNodeRenderingServiceAccessor renderingServiceAccessor;

        /// <summary>
        /// Initializes a new instance of the <see cref="AnimationNodeRenderingBuilder"/> class.
        /// </summary>
        /// <param name="renderingServiceAccessor">
        /// Reaches the rendering service for animation nodes.
        /// </param>
        public AnimationNodeRenderingBuilder(IAnimationNodeRenderingServiceAccessor renderingServiceAccessor)
        {
            this.renderingServiceAccessor = renderingServiceAccessor;
        }

        public Task<IEnumerable<IAnimationNodeRendering>> GetAnimationNodesAsync(int groupId, CancellationToken token)
        {
            return Task.FromResult(this.renderingServiceAccessor.GetAnimationNodeRenderingData(groupId));
        }

        /// <summary>
        /// The service renders the nodes from their current state for the first load too.
        /// </summary>
        public Task<IEnumerable<IAnimationNodeRendering>> GetAnimationNodesForInitialLoadAsync(int groupId, CancellationToken token)
        {
            return this.GetAnimationNodesAsync(groupId, token);
        }
    }
}
