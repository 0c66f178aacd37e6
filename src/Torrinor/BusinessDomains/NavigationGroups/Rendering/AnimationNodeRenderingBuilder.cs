namespace Torrinor.BusinessDomains.NavigationGroups.Rendering
{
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
    }
}
