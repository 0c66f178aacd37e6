namespace Torrinor.BusinessDomains.Users
{
    using System;

    /// <summary>
    /// The identity of a logged-in user. Serializable, because the session
    /// (<c>WebAppSession</c>) keeps it.
    /// </summary>
    [Serializable]
    public class UserIdentity : IUserIdentity
    {
        /// <summary>
        /// The login name of the super admin on the Admin site.
        /// </summary>
        public const string SuperAdminUserName = "admin";

        /// <summary>
        /// Initializes a new instance of the <see cref="UserIdentity"/> class.
        /// </summary>
        /// <param name="id">
        /// The id of the user's row.
        /// </param>
        /// <param name="userName">
        /// The login name (the account name stored in the database).
        /// </param>
        /// <param name="displayName">
        /// The name of the person who signed in, when it differs from the account (Active
        /// Directory group logins); null otherwise.
        /// </param>
        /// <param name="siteIdentity">
        /// The site the user belongs to.
        /// </param>
        public UserIdentity(int id, string userName, string displayName, ISiteIdentity siteIdentity)
        {
            this.Id = id;
            this.UserName = userName;
            this.DisplayName = displayName;
            this.SiteIdentity = siteIdentity;
        }

        /// <summary>
        /// Gets the id of the user's row in the Users table.
        /// </summary>
        public int Id { get; }

        /// <summary>
        /// Gets the login name of the account.
        /// </summary>
        public string UserName { get; }

        /// <summary>
        /// Gets the name of the person who signed in through an Active Directory group account, or
        /// null when the user signed in with its own account.
        /// </summary>
        public string DisplayName { get; }

        /// <summary>
        /// Gets the site the user belongs to (id 0 for users of the Admin site).
        /// </summary>
        public ISiteIdentity SiteIdentity { get; }

        /// <summary>
        /// The super admin is the user named "admin" (any case) of the Admin site (site id 0).
        /// A user named "admin" of another site is not.
        /// </summary>
        /// <returns>
        /// True for the super admin.
        /// </returns>
        public bool IsSuperAdminUser()
        {
            return this.SiteIdentity != null
                && this.SiteIdentity.Id == 0
                && string.Equals(this.UserName, UserIdentity.SuperAdminUserName, StringComparison.OrdinalIgnoreCase);
        }
    }
}
