namespace Torrinor.DataPersistence.NavigationGroups
{
    using RCWebViewDBLibrary.Database_Accessors;

    /// <summary>
    /// Provides the navigation-group data of the main database.
    /// </summary>
    public class NavigationGroupDatabaseContextProvider : INavigationGroupDatabaseContextProvider
    {
        private readonly IDatabaseAccessorProvider databaseAccessorProvider;

        /// <summary>
        /// Initializes a new instance of the <see cref="NavigationGroupDatabaseContextProvider"/> class.
        /// </summary>
        /// <param name="databaseAccessorProvider">
        /// Creates the accessors of the main database.
        /// </param>
        public NavigationGroupDatabaseContextProvider(IDatabaseAccessorProvider databaseAccessorProvider)
        {
            this.databaseAccessorProvider = databaseAccessorProvider;
        }

        public IDatabaseAccessor GetContext()
        {
            return this.databaseAccessorProvider.Get();
        }
    }
}
