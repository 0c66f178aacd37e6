namespace RCWebViewDBLibrary.Database_Accessors.Login
{
    using RCWebViewDBLibrary.Database_Accessors.SiteSecurityOptions;

    /// <summary>
    /// The security options of a user's site, for the site id as a user row holds it: null for
    /// users of the Admin site, whose options are those of site id 0.
    /// </summary>
    public class UsersSecurityOptionsAccessor : SecurityOptionsAccessor
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UsersSecurityOptionsAccessor"/> class.
        /// </summary>
        /// <param name="databaseAccessor">
        /// The accessor of the main database; the caller owns it.
        /// </param>
        /// <param name="siteId">
        /// The user's site id (Users.SiteId); null for the Admin site.
        /// </param>
        public UsersSecurityOptionsAccessor(IDatabaseAccessor databaseAccessor, int? siteId)
            : base(databaseAccessor, siteId ?? 0)
        {
        }
    }
}
