namespace Torrinor.DataPersistence.NavigationGroups
{
    using System.Linq;
    using RCWebViewDBLibrary.Database_Accessors;
    using RCWebViewDBLibrary.Models;
    using Torrinor.BusinessDomains.NavigationGroups.NodeConfiguration;

    /// <summary>
    /// Provides the system objects that the nodes of navigation groups are bound to, from the
    /// main database.
    /// </summary>
    public class NavigationGroupMnemonicProvider : INavigationGroupMnemonicProvider
    {
        private readonly INavigationGroupDatabaseContextProvider contextProvider;

        /// <summary>
        /// Initializes a new instance of the <see cref="NavigationGroupMnemonicProvider"/> class.
        /// </summary>
        /// <param name="contextProvider">
        /// Provides the database contexts.
        /// </param>
        public NavigationGroupMnemonicProvider(INavigationGroupDatabaseContextProvider contextProvider)
        {
            this.contextProvider = contextProvider;
        }

        /// <summary>
        /// The mnemonic of the navigation group with the name ("NavigationGroup" and its id), or
        /// "-1" when the main database has no such group.
        /// </summary>
        /// <param name="navigationGroupName">
        /// The name of the group; null for none.
        /// </param>
        /// <returns>
        /// The mnemonic, or "-1".
        /// </returns>
        public string GetMnemonic(string navigationGroupName)
        {
            using (IDatabaseAccessor databaseAccessor = this.contextProvider.GetContext())
            {
                int? navigationGroupId = databaseAccessor.GetTable<NavigationGroup>().Where(group => group.Name == navigationGroupName).Select(group => (int?)group.Id).FirstOrDefault();
                string mnemonic = string.Empty;
                UserItemLoginInfo.GetNavGroupFromSettings(ref mnemonic, ref navigationGroupId);
                return navigationGroupId == null ? "-1" : mnemonic;
            }
        }

        public IAssociatedObjectData GetLinkedObject(long nodeId)
        {
            using (IDatabaseAccessor databaseAccessor = this.contextProvider.GetContext())
            {
                return databaseAccessor.GetTable<NavigationGroupAssociatedObject>().FirstOrDefault(row => row.NavigationGroupNodeId == nodeId && row.AssociationIndex == 0 && row.SystemId != null);
            }
        }

        public IAssociatedObjectData GetClickDestination(long nodeId, int index)
        {
            using (IDatabaseAccessor databaseAccessor = this.contextProvider.GetContext())
            {
                return databaseAccessor.GetTable<NavigationGroupClickDestination>().FirstOrDefault(row => row.NavigationGroupNodeId == nodeId && row.AssociationIndex == index && row.SystemId != null);
            }
        }
    }
}
