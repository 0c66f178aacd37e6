namespace RCWebViewDBLibrary.Models
{
    /// <summary>
    /// A user as the lists of a site's users show it: the user with what its roles give it, its
    /// landing settings on the site and the home group those settings name.
    /// </summary>
    public class UserListItem : UserItem
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UserListItem"/> class. Reads the user's
        /// roles, its settings on the site and the systems singled out for it.
        /// </summary>
        /// <param name="user">
        /// The user's row.
        /// </param>
        /// <param name="siteId">
        /// The site whose landing settings are read (0 for the Admin site).
        /// </param>
        public UserListItem(Users user, int siteId)
            : base(user, siteId)
        {
            this.HomeGroupDetails = new UserHomeGroupDetails
            {
                SystemId = this.LoginInfo.SystemRedirect ?? 0,
                GroupRedirect = this.LoginInfo.SystemGroupMnemonic ?? string.Empty
            };
            this.MyControlGroupDetails = new UserHomeGroupDetails
            {
                SystemId = this.LoginInfo.MyControlSystemRedirect ?? 0,
                GroupRedirect = this.LoginInfo.MyControlGroupMnemonic ?? string.Empty
            };
        }

        /// <summary>
        /// Gets the user's home group on the site: the system it lands on.
        /// </summary>
        public UserHomeGroupDetails HomeGroupDetails { get; }

        /// <summary>
        /// Gets the user's myControl (mobile app) home group on the site: the system it lands on.
        /// </summary>
        public UserHomeGroupDetails MyControlGroupDetails { get; }
    }
}
