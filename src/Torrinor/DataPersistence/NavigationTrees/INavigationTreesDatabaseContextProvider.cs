namespace Torrinor.DataPersistence.NavigationTrees
{
    /// <summary>
    /// Gives the database context in which the navigation trees are read and written.
    /// </summary>
    public interface INavigationTreesDatabaseContextProvider
    {
    }
}
