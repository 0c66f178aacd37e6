namespace Torrinor.BusinessDomains.Users.Permissions
{
    using System.Collections.Generic;

    /// <summary>
    /// Checks a user's permissions.
    /// </summary>
    public interface IUserPermissionsVerifier
    {
        /// <summary>
        /// Whether the user holds every one of the permissions (true for none).
        /// </summary>
        /// <param name="requestedPermissions">
        /// The permissions required.
        /// </param>
        /// <returns>
        /// True when all are held.
        /// </returns>
        bool VerifyPermissions(ISet<AllPermissions> requestedPermissions);

        /// <summary>
        /// Whether the user holds the permission.
        /// </summary>
        /// <param name="requestedPermission">
        /// The permission required.
        /// </param>
        /// <returns>
        /// True when held.
        /// </returns>
        bool VerifyPermission(AllPermissions requestedPermission);

        /// <summary>
        /// Whether the user holds at least one of the permissions (false for none).
        /// </summary>
        /// <param name="requestedPermissions">
        /// The permissions of which one is enough.
        /// </param>
        /// <returns>
        /// True when any is held.
        /// </returns>
        bool VerifyAtLeastOneOfPermissions(ISet<AllPermissions> requestedPermissions);
    }
}
