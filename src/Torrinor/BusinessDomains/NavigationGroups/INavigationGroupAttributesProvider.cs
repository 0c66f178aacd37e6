namespace Torrinor.BusinessDomains.NavigationGroups
{
    using Torrinor.BusinessDomains.NavigationGroups.Rendering;

    /// <summary>
    /// Provides the attributes of navigation groups.
    /// </summary>
    public interface INavigationGroupAttributesProvider
    {
        /// <summary>
        /// The GUID of the group; null when there is no such group.
        /// </summary>
        string GetGroupGuid(int groupId);

        /// <summary>
        /// The details of the group; null when there is no such group.
        /// </summary>
        IGroupDetails GetGroupDetails(int groupId);

        /// <summary>
        /// The background image of the group, without data when it has none.
        /// </summary>
        IBackgroundImageData GetBackgroundImage(int groupId);
    }
}
