/*
 * Reads what a navigation group is rendered with, by group id: its GUID, its details and its
 * background image.
 */
namespace Torrinor.BusinessDomains.NavigationGroups.Rendering
{
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Manages the rendering of navigation groups.
    /// </summary>
    public interface IGroupRenderingManager
    {
        Task<string> GetGroupGuid(int groupId, CancellationToken token);

        Task<IGroupDetails> GetGroupDetailsAsync(int groupId, CancellationToken token);

        Task<IBackgroundImageData> GetBackgroundImageAsync(int groupId, CancellationToken token);
    }
}
