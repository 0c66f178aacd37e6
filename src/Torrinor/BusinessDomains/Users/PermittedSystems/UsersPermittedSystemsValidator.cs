namespace Torrinor.BusinessDomains.Users.PermittedSystems
{
    using System.Collections.Generic;
    using System.Linq;
    using RCWebViewDBLibrary.Models;

    /// <summary>
    /// Checks systems against the systems that a user is permitted to reach on a site, as the
    /// permitted systems accessor reads them.
    /// </summary>
    public class UsersPermittedSystemsValidator : IPermittedSystemsValidator
    {
        private readonly IPermittedSystemsAccessor permittedSystemsAccessor;

        /// <summary>
        /// Initializes a new instance of the <see cref="UsersPermittedSystemsValidator"/> class.
        /// </summary>
        /// <param name="permittedSystemsAccessor">
        /// Reads the systems that users may reach.
        /// </param>
        public UsersPermittedSystemsValidator(IPermittedSystemsAccessor permittedSystemsAccessor)
        {
            this.permittedSystemsAccessor = permittedSystemsAccessor;
        }

        public bool AreSystemsPermitted(int siteId, int userId, IEnumerable<int> systemIds)
        {
            var permitted = new HashSet<int>(this.GetPermittedSystems(siteId, userId).Select(system => system.Id));
            return systemIds.All(permitted.Contains);
        }

        public IReadOnlyList<Systems> GetPermittedSystems(int siteId, int userId)
        {
            return this.permittedSystemsAccessor.GetPermittedSystems(siteId, userId);
        }
    }
}
