namespace Torrinor.BusinessDomains.NavigationGroups.Rendering
{
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Manages the rendering of navigation groups from their attributes.
    /// </summary>
    public class GroupRenderingManager : IGroupRenderingManager
    {
        private readonly INavigationGroupAttributesProvider attributesProvider;

        /// <summary>
        /// Initializes a new instance of the <see cref="GroupRenderingManager"/> class.
        /// </summary>
        /// <param name="attributesProvider">
        /// Provides the attributes of navigation groups.
        /// </param>
        public GroupRenderingManager(INavigationGroupAttributesProvider attributesProvider)
        {
            this.attributesProvider = attributesProvider;
        }

        public Task<string> GetGroupGuid(int groupId, CancellationToken token)
        {
            return Task.FromResult(this.attributesProvider.GetGroupGuid(groupId));
        }

        public Task<IGroupDetails> GetGroupDetailsAsync(int groupId, CancellationToken token)
        {
            return Task.FromResult(this.attributesProvider.GetGroupDetails(groupId));
        }

        public Task<IBackgroundImageData> GetBackgroundImageAsync(int groupId, CancellationToken token)
        {
            return Task.FromResult(this.attributesProvider.GetBackgroundImage(groupId));
        }
    }
}
