namespace Torrinor.DataPersistence.Users.Roles
{
    using System.Collections.Generic;
    using System.Linq;
    using RCWebViewDBLibrary.Models;
    using Torrinor.BusinessDomains.Users.Permissions;
    using Torrinor.BusinessDomains.Users.PermittedSystems;

    /// <summary>
    /// Reads the systems that the roles of users give them, through the roles context.
    /// </summary>
    public class UserRolesAccessor : IRolesSystemsDataAccessor
    {
        private readonly UserRolesContext userRolesContext;

        /// <summary>
        /// Initializes a new instance of the <see cref="UserRolesAccessor"/> class.
        /// </summary>
        /// <param name="userRolesContext">
        /// Reads the users, their roles, sites and systems.
        /// </param>
        public UserRolesAccessor(UserRolesContext userRolesContext)
        {
            this.userRolesContext = userRolesContext;
        }

        /// <summary>
        /// The systems as the user's permissions grant them: every system to users of the Admin
        /// site, the systems of their site (or those singled out for them) to other users.
        /// </summary>
        public IReadOnlyCollection<int> GetPermittedSystemIds(int userId)
        {
            Users user = this.userRolesContext.GetUser(userId);
            if (user == null)
            {
                return new int[0];
            }

            var permissions = new UserPermissions(this.userRolesContext, user);
            return this.userRolesContext.GetSystemIds(null).Where(permissions.CanUserAccessSystem).ToList();
        }
    }
}
