namespace RCWebViewDBLibrary.Components
{
    /// <summary>
    /// The site and system the current request's URL addresses, as <see cref="AppUrl"/> resolves
    /// them against the configured sites.
    /// </summary>
    public interface IAppUrl
    {
        /// <summary>
        /// Gets a value indicating whether the URL addresses the Admin site.
        /// </summary>
        bool IsAdminSite { get; }

        /// <summary>
        /// Gets the id of the addressed site; null for the Admin site and unknown sites.
        /// </summary>
        int? SiteId { get; }

        /// <summary>
        /// Gets the addressed site's path; empty unless it is "Admin" or a configured site.
        /// </summary>
        string SitePath { get; }

        /// <summary>
        /// Gets the addressed system's id as written in the URL; empty unless it is a system of
        /// the site.
        /// </summary>
        string SystemId { get; }

        /// <summary>
        /// Gets the addressed system's id as a number, or null.
        /// </summary>
        int? SystemIdToInt { get; }
    }
}
