namespace Torrinor.BusinessDomains.NavigationGroups.Rendering
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Manages the rendering of the text nodes of navigation groups.
    /// </summary>
    public interface ITextNodeRenderingManager
    {
        /// <summary>
        /// All text nodes of the group.
        /// </summary>
        Task<ITextNodeRenderingContainer> GetGroupsTextNodesAsync(int groupId, CancellationToken token);

        /// <summary>
        /// The text nodes of the group that changed after the time.
        /// </summary>
        Task<ITextNodeRenderingContainer> GetGroupsUpdatedTextNodesByRangeAsync(int groupId, DateTime rangeStart, CancellationToken token);
    }
}
