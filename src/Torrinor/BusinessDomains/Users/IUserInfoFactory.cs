namespace Torrinor.BusinessDomains.Users
{
    using Torrinor.BusinessDomains.Users.Permissions;

    /// <summary>
    /// Builds what the application knows about a user from the stored users and roles.
    /// </summary>
    public interface IUserInfoFactory
    {
        /// <summary>
        /// The permissions of the user.
        /// </summary>
        /// <param name="userIdentity">
        /// The user; may be null.
        /// </param>
        /// <returns>
        /// The permissions, or null when there is no identity or no such user.
        /// </returns>
        IUserPermissions GetPermissions(IUserIdentity userIdentity);

        /// <summary>
        /// The permissions of the user with the id.
        /// </summary>
        /// <param name="userId">
        /// The id of the user's row.
        /// </param>
        /// <returns>
        /// The permissions, or null when there is no such user.
        /// </returns>
        IUserPermissions GetPermissions(int userId);

        /// <summary>
        /// The permissions of the site's public (anonymous) user, the user named "public".
        /// </summary>
        /// <param name="siteId">
        /// The site id.
        /// </param>
        /// <returns>
        /// The permissions, or null when the site has no public user.
        /// </returns>
        IUserPermissions GetPublicUserPermissions(int siteId);

        /// <summary>
        /// The settings that apply to the user.
        /// </summary>
        /// <param name="userIdentity">
        /// The user; may be null.
        /// </param>
        /// <returns>
        /// The settings, or null when there is no identity.
        /// </returns>
        IUserSettings GetUserSettings(IUserIdentity userIdentity);

        /// <summary>
        /// The schedules of the enterprise schedules the user may change; null without a user.
        /// </summary>
        IUserSchedulePermissions GetSchedulePermissions(IUserIdentity userIdentity);

        /// <summary>
        /// The navigation tree the user sees in the site of the identity (the user's settings
        /// there); an empty tree when none is set.
        /// </summary>
        /// <param name="userIdentity">
        /// The user.
        /// </param>
        /// <returns>
        /// The tree.
        /// </returns>
        Torrinor.BusinessDomains.NavigationTrees.UsersNavigationTree GetNavigationTree(IUserIdentity userIdentity);
    }
}
