namespace Torrinor.DataPersistence.NavigationGroups
{
    using Torrinor.BusinessDomains.NavigationGroups.NodeConfiguration;

    /// <summary>
    /// Provides the system objects that the nodes of navigation groups are bound to.
    /// </summary>
    public interface INavigationGroupMnemonicProvider
    {
        /// <summary>
        /// The mnemonic of the navigation group with the name, or "-1" when there is no such group.
        /// </summary>
        /// <param name="navigationGroupName">
        /// The name of the group; null for none.
        /// </param>
        /// <returns>
        /// The mnemonic, or "-1".
        /// </returns>
        string GetMnemonic(string navigationGroupName);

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
