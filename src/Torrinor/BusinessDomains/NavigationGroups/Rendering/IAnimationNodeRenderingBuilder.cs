namespace Torrinor.BusinessDomains.NavigationGroups.Rendering
{
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Builds the rendering data of the animation nodes of navigation groups.
    /// </summary>
    public interface IAnimationNodeRenderingBuilder
    {
        Task<IEnumerable<IAnimationNodeRendering>> GetAnimationNodesAsync(int groupId, CancellationToken token);

        Task<IEnumerable<IAnimationNodeRendering>> GetAnimationNodesForInitialLoadAsync(int groupId, CancellationToken token);
    }
}
