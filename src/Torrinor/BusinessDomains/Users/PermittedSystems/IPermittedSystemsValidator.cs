namespace Torrinor.BusinessDomains.Users.PermittedSystems
{
    using System.Collections.Generic;
    using RCWebViewDBLibrary.Models;

    /// <summary>
    /// Checks systems against the systems that a user is permitted to reach.
    /// </summary>
    public interface IPermittedSystemsValidator
    {
        /// <summary>
        /// Whether the user may reach every one of the systems on the site.
        /// </summary>
        bool AreSystemsPermitted(int siteId, int userId, IEnumerable<int> systemIds);

        /// <summary>
        /// The systems of the site that the user may reach.
        /// </summary>
        IReadOnlyList<Systems> GetPermittedSystems(int siteId, int userId);
    }
}
