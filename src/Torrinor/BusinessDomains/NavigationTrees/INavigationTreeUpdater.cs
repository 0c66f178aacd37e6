namespace Torrinor.BusinessDomains.NavigationTrees
{
    /// <summary>
    /// Updates the branches of a navigation tree.
    /// </summary>
    public interface INavigationTreeUpdater
    {
    }
}
