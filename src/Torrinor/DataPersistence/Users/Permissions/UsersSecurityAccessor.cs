namespace Torrinor.DataPersistence.Users.Permissions
{
    using RCWebViewDBLibrary.Database_Accessors;
    using Torrinor.BusinessDomains.Users.Permissions;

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
    }
}
