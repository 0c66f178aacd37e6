namespace Torrinor.BusinessDomains.Users.Permissions
{
    /// <summary>
    /// What a user's roles grant together.
    /// </summary>
    public class EffectiveUserPermissions
    {
        /// <summary>
        /// Gets or sets the highest access level of the user's roles; 0 when none gives one.
        /// </summary>
        public int AccessLevel { get; set; }

        /// <summary>
        /// Gets or sets the permission bits (bits 0 to 31 from the roles' RoleMask, 32 to 63 from
        /// their RoleMask2); every bit for admin users.
        /// </summary>
        public long RoleMask { get; set; }
    }
}
