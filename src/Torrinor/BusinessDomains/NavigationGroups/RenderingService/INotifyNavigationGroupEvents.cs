namespace Torrinor.BusinessDomains.NavigationGroups.RenderingService
{
    /// <summary>
    /// Notifies the rendering service of the events of navigation groups.
    /// </summary>
    public interface INotifyNavigationGroupEvents
    {
        /// <summary>
        /// The navigation group was deleted.
        /// </summary>
        void DeleteNavGroup(int navGroupId);
    }
}
