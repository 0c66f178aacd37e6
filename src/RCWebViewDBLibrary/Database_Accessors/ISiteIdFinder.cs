namespace RCWebViewDBLibrary.Database_Accessors
{
    /// <summary>
    /// Finds the id of a site from its path.
    /// </summary>
    public interface ISiteIdFinder
    {
        /// <summary>
        /// The site with the path: whether it was found, its id, and whether it is the Admin
        /// site (found, id 0).
        /// </summary>
        (bool found, int siteId, bool isAdminSite) GetIdForPath(string sitePath);
    }
}
