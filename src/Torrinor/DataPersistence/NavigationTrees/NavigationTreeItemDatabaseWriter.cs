namespace Torrinor.DataPersistence.NavigationTrees
{
    using Torrinor.BusinessDomains.NavigationTrees;

    /// <summary>
    /// Writes navigation tree items to the database.
    /// </summary>
    public class NavigationTreeItemDatabaseWriter : INavigationTreeItemDatabaseWriter
    {
        private readonly INavigationTreesDatabaseContextProvider databaseContextProvider;

        /// <summary>
        /// Initializes a new instance of the <see cref="NavigationTreeItemDatabaseWriter"/> class.
        /// </summary>
        /// <param name="databaseContextProvider">
        /// Gives the database context of the navigation trees.
        /// </param>
        public NavigationTreeItemDatabaseWriter(INavigationTreesDatabaseContextProvider databaseContextProvider)
        {
            this.databaseContextProvider = databaseContextProvider;
        }
    }
}
