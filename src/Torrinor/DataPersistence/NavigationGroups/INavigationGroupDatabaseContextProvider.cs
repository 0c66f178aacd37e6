namespace Torrinor.DataPersistence.NavigationGroups
{
    /// <summary>
    /// Provides the navigation-group data of the main database.
    /// </summary>
    public interface INavigationGroupDatabaseContextProvider
    {
    }
}
