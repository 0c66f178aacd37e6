namespace RCWebViewDBLibrary.Database_Accessors.Site_Users
{
    using System.Collections.Generic;
    using RCWebViewDBLibrary.Models;

    /// <summary>
    /// The users of a site.
    /// </summary>
    public interface ISiteUsers
    {
        /// <summary>
        /// The site's users.
        /// </summary>
        /// <returns>
        /// The users, ordered by login name.
        /// </returns>
        List<UserListItem> GetUserList();
    }
}
