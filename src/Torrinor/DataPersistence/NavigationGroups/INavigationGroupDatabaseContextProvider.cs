namespace Torrinor.DataPersistence.NavigationGroups
{
    using RCWebViewDBLibrary.Database_Accessors;

    /// <summary>
    /// Provides the database contexts that navigation groups are read and written through.
    /// </summary>
    public interface INavigationGroupDatabaseContextProvider
    {
        /// <summary>
        /// A new accessor of the main database; the caller disposes it.
        /// </summary>
        IDatabaseAccessor GetContext();
    }
}
