namespace Torrinor.DataPersistence.NavigationTrees
{
    using RCWebViewDBLibrary.Database_Accessors;

    /// <summary>
    /// Gives the database context in which the navigation trees are read and written, over the
    /// main database.
    /// </summary>
    public class NavigationTreesDatabaseContextProvider : INavigationTreesDatabaseContextProvider
    {
        private readonly IDatabaseAccessorProvider databaseAccessorProvider;

        /// <summary>
        /// Initializes a new instance of the <see cref="NavigationTreesDatabaseContextProvider"/>
        /// class.
        /// </summary>
        /// <param name="databaseAccessorProvider">
        /// Gives accessors of the main database.
        /// </param>
        public NavigationTreesDatabaseContextProvider(IDatabaseAccessorProvider databaseAccessorProvider)
        {
            this.databaseAccessorProvider = databaseAccessorProvider;
        }

        /// <summary>
        /// A new accessor of the main database; the caller disposes of it.
        /// </summary>
        public IDatabaseAccessor Get()
        {
            return this.databaseAccessorProvider.Get();
        }
    }
}
