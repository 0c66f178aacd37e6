namespace Torrinor.BusinessDomains.Users.PermittedSystems
{
    using System.Collections.Generic;

    /// <summary>
    /// Reads the systems that the roles of users give them.
    /// </summary>
    public interface IRolesSystemsDataAccessor
    {
        /// <summary>
        /// The ids of the systems the user may reach; none when there is no such user.
        /// </summary>
        IReadOnlyCollection<int> GetPermittedSystemIds(int userId);
    }
}
