namespace Torrinor.BusinessDomains.NavigationGroups
{
    /// <summary>
    /// Provides the attributes of navigation groups.
    /// </summary>
    public interface INavigationGroupAttributesProvider
    {
    }
}
