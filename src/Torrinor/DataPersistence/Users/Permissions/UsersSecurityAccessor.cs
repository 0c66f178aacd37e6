namespace Torrinor.DataPersistence.Users.Permissions
{
    using System;
    using RCWebViewDBLibrary.Database_Accessors;
    using RCWebViewDBLibrary.Models;
    using Torrinor.BusinessDomains.Users;
    using Torrinor.BusinessDomains.Users.Permissions;
    using Torrinor.DataPersistence.Users.Roles;

    /// <summary>
    /// Reads the effective security permissions of users from the main database.
    /// </summary>
    public class UsersSecurityAccessor : IUsersSecurityAccessor
    {
        private readonly IDatabaseAccessor databaseAccessor;

        /// <summary>
        /// Initializes a new instance of the <see cref="UsersSecurityAccessor"/> class.
        /// </summary>
        /// <param name="databaseAccessor">
        /// The accessor of the main database; the caller owns it.
        /// </param>
        public UsersSecurityAccessor(IDatabaseAccessor databaseAccessor)
        {
            this.databaseAccessor = databaseAccessor;
        }

        /// <summary>
        /// What the user's roles grant together: the highest access level and the permission
        /// bits of all its roles; admin users and the super admin hold every bit.
        /// </summary>
        /// <param name="userIdentity">
        /// The user.
        /// </param>
        /// <returns>
        /// The user's access level and permission bits.
        /// </returns>
        public EffectiveUserPermissions GetEffectiveUserPermissions(IUserIdentity userIdentity)
        {
            var userRolesContext = new UserRolesContext(this.databaseAccessor);
            Users user = userRolesContext.GetUser(userIdentity.Id);
            var permissions = new EffectiveUserPermissions { AccessLevel = userRolesContext.GetAccessLevel(userIdentity.Id) ?? 0 };

            if (user != null && (user.IsAdmin || (user.SiteId == null && string.Equals(user.UserID, UserIdentity.SuperAdminUserName, StringComparison.OrdinalIgnoreCase))))
            {
                permissions.RoleMask = -1L;
            }
            else
            {
                foreach (Role role in userRolesContext.GetRoles(userIdentity.Id))
                {
                    permissions.RoleMask |= ((long)(uint)role.RoleMask2 << 32) | (uint)role.RoleMask;
                }
            }

            return permissions;
        }
    }
}
