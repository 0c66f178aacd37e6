using RCWebViewDBLibrary.Models;
using System.Collections.Generic;

namespace ActiveDirectoryLogin.Models
{
    /// <summary>
    /// Provides date time comparison for last login time sort ordering
    /// </summary>
    public class LastLoginTimeComparer : IComparer<UserListItem>
    {
        public int Compare(UserListItem d1, UserListItem d2)
        {
            return d1.LastLogin.CompareTo(d2.LastLogin);
        }

        /// <summary>
        /// This overload is not part of IComparer&lt;UserListItem&gt;. It is used only by direct
        /// calls with UserItem arguments.
        /// </summary>
        public int Compare(UserItem d1, UserItem d2)
        {
            return d1.LastLogIn.CompareTo(d2.LastLogIn);
        }
    }
}
