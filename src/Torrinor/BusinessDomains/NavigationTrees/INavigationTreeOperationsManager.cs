namespace Torrinor.BusinessDomains.NavigationTrees
{
    /// <summary>
    /// Carries out operations on whole navigation trees.
    /// </summary>
    public interface INavigationTreeOperationsManager
    {
    }
}
