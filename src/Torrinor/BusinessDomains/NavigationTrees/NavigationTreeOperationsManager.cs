namespace Torrinor.BusinessDomains.NavigationTrees
{
    /// <summary>
    /// Carries out operations on whole navigation trees.
    /// </summary>
    public class NavigationTreeOperationsManager : INavigationTreeOperationsManager
    {
    }
}
