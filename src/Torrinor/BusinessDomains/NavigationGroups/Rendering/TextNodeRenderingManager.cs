namespace Torrinor.BusinessDomains.NavigationGroups.Rendering
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;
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

        public Task<ITextNodeRenderingContainer> GetGroupsTextNodesAsync(int groupId, CancellationToken token)
        {
            return this.GetGroupsUpdatedTextNodesByRangeAsync(groupId, DateTime.MinValue, token);
        }

        public Task<ITextNodeRenderingContainer> GetGroupsUpdatedTextNodesByRangeAsync(int groupId, DateTime rangeStart, CancellationToken token)
        {
            return Task.FromResult(this.renderingServiceAccessor.GetTextNodeRenderingData(groupId, rangeStart));
        }
    }
}
