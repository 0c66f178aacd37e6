namespace Torrinor.BusinessDomains.Users.Permissions
{
    /// <summary>
    /// Reads the effective security permissions of users.
    /// </summary>
    public interface IUsersSecurityAccessor
    {
        /// <summary>
        /// What the user's roles grant together.
        /// </summary>
        /// <param name="userIdentity">
        /// The user.
        /// </param>
        /// <returns>
        /// The user's access level and permission bits.
        /// </returns>
        EffectiveUserPermissions GetEffectiveUserPermissions(IUserIdentity userIdentity);
    }
}
