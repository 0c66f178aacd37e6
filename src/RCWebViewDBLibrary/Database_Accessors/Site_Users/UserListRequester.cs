namespace RCWebViewDBLibrary.Database_Accessors.Site_Users
{
    using System.Collections.Generic;
    using RCWebViewDBLibrary.Models;

    /// <summary>
    /// Gives a list of users.
    /// </summary>
    public abstract class UserListRequester
    {
        /// <summary>
        /// The users of the list.
        /// </summary>
        /// <returns>
        /// The users, ordered by login name.
        /// </returns>
        public abstract List<UserListItem> GetUserList();
    }
}
