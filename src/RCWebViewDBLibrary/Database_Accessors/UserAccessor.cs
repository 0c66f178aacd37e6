namespace RCWebViewDBLibrary.Database_Accessors
{
    using System.Linq;
    using RCWebViewDBLibrary.Models;

    /// <summary>
    /// Reads users from the main database.
    /// </summary>
    public class UserAccessor
    {
        private readonly IDatabaseAccessor databaseAccessor;

        /// <summary>
        /// Initializes a new instance of the <see cref="UserAccessor"/> class.
        /// </summary>
        /// <param name="databaseAccessor">
        /// The accessor of the main database; the caller owns it.
        /// </param>
        public UserAccessor(IDatabaseAccessor databaseAccessor)
        {
            this.databaseAccessor = databaseAccessor;
        }

        /// <summary>
        /// The user with the id, or null.
        /// </summary>
        /// <param name="userId">
        /// The id of the user's row.
        /// </param>
        /// <returns>
        /// The user or null.
        /// </returns>
        public Users GetUserById(int userId)
        {
            return this.databaseAccessor.GetTable<Users>().FirstOrDefault(user => user.Id == userId);
        }

        /// <summary>
        /// The login name of the user with the id, or null.
        /// </summary>
        /// <param name="userId">
        /// The id of the user's row.
        /// </param>
        /// <returns>
        /// The login name or null.
        /// </returns>
        public string GetUsernameById(int userId)
        {
            return this.databaseAccessor.GetTable<Users>().Where(user => user.Id == userId).Select(user => user.UserID).FirstOrDefault();
        }

        /// <summary>
        /// The id of the site of the user with the id; 0 for users of the Admin site and when
        /// there is no such user.
        /// </summary>
        /// <param name="userId">
        /// The id of the user's row.
        /// </param>
        /// <returns>
        /// The site id.
        /// </returns>
        public int GetSiteById(int userId)
        {
            return this.databaseAccessor.GetTable<Users>().Where(user => user.Id == userId).Select(user => user.SiteId).FirstOrDefault() ?? 0;
        }

        /// <summary>
        /// Finds the user of the site (the user of the Admin site when isAdminSite) with the login
        /// name (compared as the database collates).
        /// </summary>
        /// <param name="userName">The login name.</param>
        /// <param name="siteId">The site id.</param>
        /// <param name="isAdminSite">Whether the user belongs to the Admin site.</param>
        /// <returns>Whether found, the id of the user's row, and how it signs in.</returns>
        public (bool isFound, int userId, UserCredentialTypes type) GetUserIdAndType(string userName, int siteId, bool isAdminSite)
        {
            IQueryable<Users> users = this.databaseAccessor.GetTable<Users>().Where(row => row.UserID == userName);
            Users user = isAdminSite ? users.FirstOrDefault(row => row.SiteId == null) : users.FirstOrDefault(row => row.SiteId == siteId);

            return user == null ? (false, 0, UserCredentialTypes.Local) : (true, user.Id, (UserCredentialTypes)user.UserType);
        }

        /// <summary>
        /// Whether the user with the id is an administrator, who may see every system.
        /// </summary>
        /// <param name="userId">
        /// The id of the user's row.
        /// </param>
        /// <returns>
        /// True for an administrator.
        /// </returns>
        public bool IsAdminUser(int userId)
        {
            return this.databaseAccessor.GetTable<Users>().Any(user => user.Id == userId && user.IsAdmin);
        }
    }
}
