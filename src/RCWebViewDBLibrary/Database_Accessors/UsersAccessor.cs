namespace RCWebViewDBLibrary.Database_Accessors
{
    using System.Linq;
    using RCWebViewDBLibrary.Models;

    /// <summary>
    /// Reads the users of one site.
    /// </summary>
    public class UsersAccessor
    {
        private readonly IDatabaseAccessor databaseAccessor;

        private readonly int siteId;

        /// <summary>
        /// Initializes a new instance of the <see cref="UsersAccessor"/> class.
        /// </summary>
        /// <param name="databaseAccessor">
        /// The accessor of the main database; the caller owns it.
        /// </param>
        /// <param name="siteId">
        /// The site (0 for the Admin site, whose users have no site id).
        /// </param>
        public UsersAccessor(IDatabaseAccessor databaseAccessor, int siteId)
        {
            this.databaseAccessor = databaseAccessor;
            this.siteId = siteId;
        }

        /// <summary>
        /// The user of the site with the login name (compared as the database collates); null when
        /// there is none.
        /// </summary>
        /// <param name="userName">
        /// The login name.
        /// </param>
        /// <returns>
        /// The user's row, or null.
        /// </returns>
        public Users GetUser(string userName)
        {
            return this.databaseAccessor.GetTable<Users>()
                .FirstOrDefault(user => user.UserID == userName && (user.SiteId ?? 0) == this.siteId);
        }
    }
}
