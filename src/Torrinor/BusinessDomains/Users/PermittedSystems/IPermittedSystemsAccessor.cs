namespace Torrinor.BusinessDomains.Users.PermittedSystems
{
    using System.Collections.Generic;
    using RCWebViewDBLibrary.Models;

    /// <summary>
    /// Reads the systems that a user may reach on a site.
    /// </summary>
    public interface IPermittedSystemsAccessor
    {
        /// <summary>
        /// The systems of the site (of every site for the Admin site, 0) that the user may reach.
        /// </summary>
        IReadOnlyList<Systems> GetPermittedSystems(int siteId, int userId);
    }
}
