namespace Torrinor.BusinessDomains.Users
{
    /// <summary>
    /// Who a logged-in user is: the identity that the session keeps.
    /// </summary>
    public interface IUserIdentity
    {
        /// <summary>
        /// Gets the id of the user's row in the Users table.
        /// </summary>
        int Id { get; }

        /// <summary>
        /// Gets the login name of the account.
        /// </summary>
        string UserName { get; }

        /// <summary>
        /// Gets the site the user belongs to (id 0 for users of the Admin site).
        /// </summary>
        ISiteIdentity SiteIdentity { get; }

        /// <summary>
        /// Whether the user is the super admin: the user named "admin" of the Admin site, who may
        /// work on every site.
        /// </summary>
        /// <returns>
        /// True for the super admin.
        /// </returns>
        bool IsSuperAdminUser();
    }
}
