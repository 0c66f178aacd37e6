namespace Torrinor.DataPersistence.NavigationGroups
{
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
    }
}
