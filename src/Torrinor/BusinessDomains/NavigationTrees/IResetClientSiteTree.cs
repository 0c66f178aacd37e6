namespace Torrinor.BusinessDomains.NavigationTrees
{
    /// <summary>
    /// Resets the navigation tree that a site's clients are shown.
    /// </summary>
    public interface IResetClientSiteTree
    {
        /// <summary>
        /// The trees of the site's clients are built again at their next read (after the site's
        /// path changed, as they hold it).
        /// </summary>
        /// <param name="siteId">
        /// The site.
        /// </param>
        void Reset(int siteId);
    }
}
