namespace Torrinor.BusinessDomains.NavigationTrees
{
    /// <summary>
    /// Writes navigation tree items to the database.
    /// </summary>
    public interface INavigationTreeItemDatabaseWriter
    {
    }
}
