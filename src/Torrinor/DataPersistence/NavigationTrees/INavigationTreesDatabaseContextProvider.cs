namespace Torrinor.DataPersistence.NavigationTrees
{
    using RCWebViewDBLibrary.Database_Accessors;

    /// <summary>
    /// Gives the database context in which the navigation trees are read and written.
    /// </summary>
    public interface INavigationTreesDatabaseContextProvider
    {
        /// <summary>
        /// A new accessor of the database; the caller disposes of it.
        /// </summary>
        IDatabaseAccessor Get();
    }
}
