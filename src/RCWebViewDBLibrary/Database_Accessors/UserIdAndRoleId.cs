namespace RCWebViewDBLibrary.Database_Accessors
{
    /// <summary>
    /// A role given to a user, by their ids.
    /// </summary>
    public class UserIdAndRoleId : IUserRolePairing
    {
        /// <summary>
        /// Gets or sets the id of the user's row.
        /// </summary>
        public int UserId { get; set; }

        /// <summary>
        /// Gets or sets the id of the role's row.
        /// </summary>
        public int RoleId { get; set; }
    }
}
