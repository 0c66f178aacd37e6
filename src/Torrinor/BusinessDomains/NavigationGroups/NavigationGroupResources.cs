namespace Torrinor.BusinessDomains.NavigationGroups
{
    /// <summary>
    /// The resources of navigation groups.
    /// </summary>
    public class NavigationGroupResources : INavigationGroupResources
    {
    }
}
