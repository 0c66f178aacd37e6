namespace Torrinor.DataPersistence.NavigationGroups
{
    using Torrinor.BusinessDomains.NavigationGroups.NodeConfiguration;

    /// <summary>
    /// Provides the system objects that the nodes of navigation groups are bound to.
    /// </summary>
    public interface INavigationGroupMnemonicProvider
    {
        /// <summary>
        /// The object the node shows (its linked object of index 0), or null.
        /// </summary>
        IAssociatedObjectData GetLinkedObject(long nodeId);

        /// <summary>
        /// The object of the node's click destination of the index, or null.
        /// </summary>
        IAssociatedObjectData GetClickDestination(long nodeId, int index);
    }
}
