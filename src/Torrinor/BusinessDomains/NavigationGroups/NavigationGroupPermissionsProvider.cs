namespace Torrinor.BusinessDomains.NavigationGroups
{
    /// <summary>
    /// Provides the current user's permissions on navigation groups.
    /// </summary>
    public class NavigationGroupPermissionsProvider : INavigationGroupPermissionsProvider
    {
        private readonly INavigationGroupPermissions permissions;

        /// <summary>
        /// Initializes a new instance of the <see cref="NavigationGroupPermissionsProvider"/> class.
        /// </summary>
        /// <param name="permissions">
        /// The current user's permissions.
        /// </param>
        public NavigationGroupPermissionsProvider(INavigationGroupPermissions permissions)
        {
            this.permissions = permissions;
        }
    }
}
