namespace Torrinor.BusinessDomains.NavigationGroups.Rendering
{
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
    }
}
