namespace Torrinor.DataPersistence.Users.Roles
{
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
    }
}
