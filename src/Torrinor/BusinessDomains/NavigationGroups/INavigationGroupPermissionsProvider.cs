namespace Torrinor.BusinessDomains.NavigationGroups
{
    /// <summary>
    /// Provides the current user's permissions on navigation groups.
    /// </summary>
    public interface INavigationGroupPermissionsProvider
    {
    }
}
