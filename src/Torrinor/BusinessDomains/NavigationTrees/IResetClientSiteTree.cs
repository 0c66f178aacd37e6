namespace Torrinor.BusinessDomains.NavigationTrees
{
    /// <summary>
    /// Resets the navigation tree that a site's clients are shown.
    /// </summary>
    public interface IResetClientSiteTree
    {
    }
}
