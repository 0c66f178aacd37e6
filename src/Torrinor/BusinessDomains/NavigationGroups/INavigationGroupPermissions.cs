namespace Torrinor.BusinessDomains.NavigationGroups
{
    /// <summary>
    /// The current user's permissions as the navigation groups see them.
    /// </summary>
    public interface INavigationGroupPermissions
    {
    }
}
