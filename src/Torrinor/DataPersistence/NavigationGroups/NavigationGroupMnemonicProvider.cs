namespace Torrinor.DataPersistence.NavigationGroups
{
    using System.Linq;
    using RCWebViewDBLibrary.Database_Accessors;
    using RCWebViewDBLibrary.Models;

    /// <summary>
    /// Provides the mnemonics of navigation groups from the main database.
    /// </summary>
    public class NavigationGroupMnemonicProvider : INavigationGroupMnemonicProvider
    {
        private readonly INavigationGroupDatabaseContextProvider contextProvider;

        /// <summary>
        /// Initializes a new instance of the <see cref="NavigationGroupMnemonicProvider"/> class.
        /// </summary>
        /// <param name="contextProvider">
        /// Provides the navigation-group data of the main database.
        /// </param>
        public NavigationGroupMnemonicProvider(INavigationGroupDatabaseContextProvider contextProvider)
        {
            this.contextProvider = contextProvider;
        }

        /// <summary>
        /// The mnemonic of the navigation group ("NavigationGroup" and its id), or "-1" when the
        /// main database has no such group.
        /// </summary>
        /// <param name="navigationGroupId">
        /// The id of the group; null for none.
        /// </param>
        /// <returns>
        /// The mnemonic, or "-1".
        /// </returns>
        public string GetMnemonic(int? navigationGroupId)
        {
            string mnemonic = string.Empty;
            UserItemLoginInfo.GetNavGroupFromSettings(ref mnemonic, ref navigationGroupId);
            if (navigationGroupId == null)
            {
                return "-1";
            }

            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                return databaseAccessor.GetTable<NavigationGroup>().Any(group => group.Id == navigationGroupId.Value) ? mnemonic : "-1";
            }
        }
    }
}
