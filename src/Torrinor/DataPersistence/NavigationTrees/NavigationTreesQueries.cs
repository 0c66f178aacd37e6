namespace Torrinor.DataPersistence.NavigationTrees
{
    using Torrinor.BusinessDomains.NavigationTrees;

    /// <summary>
    /// Reads the stored navigation trees from the database.
    /// </summary>
    public class NavigationTreesQueries : ICachedNavigationTreeAccessor
    {
        private readonly INavigationTreesDatabaseContextProvider databaseContextProvider;

        /// <summary>
        /// Initializes a new instance of the <see cref="NavigationTreesQueries"/> class.
        /// </summary>
        /// <param name="databaseContextProvider">
        /// Gives the database context of the navigation trees.
        /// </param>
        public NavigationTreesQueries(INavigationTreesDatabaseContextProvider databaseContextProvider)
        {
            this.databaseContextProvider = databaseContextProvider;
        }
    }
}
