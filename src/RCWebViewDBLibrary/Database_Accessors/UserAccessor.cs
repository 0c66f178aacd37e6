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
