namespace ActiveDirectoryLogin.Models.Change_Approval
{
    using RCWebViewDBLibrary.Database_Accessors;
    using RCWebViewDBLibrary.Models;

    /// <summary>
    /// The second user named to confirm an approval: a user of the site with the login name.
    /// </summary>
    public class SecondaryApprovalUserAccessor
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SecondaryApprovalUserAccessor"/> class.
        /// </summary>
        /// <param name="usersAccessor">
        /// The users of the site.
        /// </param>
        /// <param name="userName">
        /// The login name of the second user.
        /// </param>
        public SecondaryApprovalUserAccessor(UsersAccessor usersAccessor, string userName)
        {
            Users user = string.IsNullOrEmpty(userName) ? null : usersAccessor.GetUser(userName);

            this.UserId = user?.Id ?? 0;
        }

        /// <summary>
        /// Gets the id of the second user; 0 when the site has no user with the name.
        /// </summary>
        public int UserId { get; }
    }
}
