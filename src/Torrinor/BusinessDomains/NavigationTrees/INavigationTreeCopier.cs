namespace Torrinor.BusinessDomains.NavigationTrees
{
    /// <summary>
    /// Copies a navigation tree onto another.
    /// </summary>
    public interface INavigationTreeCopier
    {
    }
}
