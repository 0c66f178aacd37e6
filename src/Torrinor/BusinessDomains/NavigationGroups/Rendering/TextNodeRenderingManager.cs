namespace Torrinor.BusinessDomains.NavigationGroups.Rendering
{
    using Torrinor.BusinessDomains.NavigationGroups.RenderingService;

    /// <summary>
    /// Manages the rendering of the text nodes of navigation groups through the rendering service.
    /// </summary>
    public class TextNodeRenderingManager : ITextNodeRenderingManager
    {
        private readonly ITextNodeRenderingServiceAccessor renderingServiceAccessor;

        /// <summary>
        /// Initializes a new instance of the <see cref="TextNodeRenderingManager"/> class.
        /// </summary>
        /// <param name="renderingServiceAccessor">
        /// Reaches the rendering service for text nodes.
        /// </param>
        public TextNodeRenderingManager(ITextNodeRenderingServiceAccessor renderingServiceAccessor)
        {
            this.renderingServiceAccessor = renderingServiceAccessor;
        }
    }
}
