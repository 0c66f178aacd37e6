namespace Torrinor.DataPersistence.Users.PermittedSystems
{
    using System.Collections.Generic;
    using System.Linq;
    using RCWebViewDBLibrary.Models;
    using Torrinor.BusinessDomains.EnterpriseSites;
    using Torrinor.BusinessDomains.Users.PermittedSystems;

    /// <summary>
    /// Reads the systems that a user may reach on a site: the systems of the site, narrowed by those
    /// that the user's roles give.
    /// </summary>
    public class PermittedSystemsAccessor : IPermittedSystemsAccessor
    {
        private readonly PermittedSystemsContext permittedSystemsContext;

        private readonly ISiteConfigurationAccessor siteConfigurationAccessor;

        private readonly IRolesSystemsDataAccessor rolesSystemsDataAccessor;

        /// <summary>
        /// Initializes a new instance of the <see cref="PermittedSystemsAccessor"/> class.
        /// </summary>
        /// <param name="permittedSystemsContext">
        /// Reads the systems permitted to users.
        /// </param>
        /// <param name="siteConfigurationAccessor">
        /// Reads the systems of the sites.
        /// </param>
        /// <param name="rolesSystemsDataAccessor">
        /// Reads the systems that the roles of users give them.
        /// </param>
        public PermittedSystemsAccessor(
            PermittedSystemsContext permittedSystemsContext,
            ISiteConfigurationAccessor siteConfigurationAccessor,
            IRolesSystemsDataAccessor rolesSystemsDataAccessor)
        {
            this.permittedSystemsContext = permittedSystemsContext;
            this.siteConfigurationAccessor = siteConfigurationAccessor;
            this.rolesSystemsDataAccessor = rolesSystemsDataAccessor;
        }

        public IReadOnlyList<Systems> GetPermittedSystems(int siteId, int userId)
        {
            IEnumerable<int> systemIds = this.rolesSystemsDataAccessor.GetPermittedSystemIds(userId);
            if (siteId != 0)
            {
                systemIds = systemIds.Intersect(this.siteConfigurationAccessor.GetAllSystemIdsOnSite(siteId));
            }

            return this.permittedSystemsContext.GetSystems(systemIds);
        }
    }
}
