namespace RCWebViewDBLibrary.Database_Accessors
{
    /// <summary>
    /// A role given to a user.
    /// </summary>
    public interface IUserRolePairing
    {
        /// <summary>
        /// Gets the id of the user's row.
        /// </summary>
        int UserId { get; }

        /// <summary>
        /// Gets the id of the role's row.
        /// </summary>
        int RoleId { get; }
    }
}
