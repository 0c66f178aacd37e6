namespace Torrinor.DataPersistence.Users.Roles
{
    using RCWebViewDBLibrary.Database_Accessors;
    using Torrinor.BusinessDomains.Users.PermittedSystems;

    /// <summary>
    /// Creates the accessors of the users and their roles over a database accessor.
    /// </summary>
    public class UserRolesDataPersistenceFactory
    {
        /// <summary>
        /// An accessor of the systems that the roles of users give them, reading through the
        /// given database accessor.
        /// </summary>
        /// <param name="databaseAccessor">
        /// The accessor of the main database; the caller owns it.
        /// </param>
        /// <returns>
        /// The roles systems accessor.
        /// </returns>
        public IRolesSystemsDataAccessor GetRolesSystemsDataAccessor(IDatabaseAccessor databaseAccessor)
        {
            return new UserRolesAccessor(new UserRolesContext(databaseAccessor));
        }
    }
}
