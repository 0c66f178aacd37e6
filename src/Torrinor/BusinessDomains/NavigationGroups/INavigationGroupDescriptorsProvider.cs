namespace Torrinor.BusinessDomains.NavigationGroups
{
    /// <summary>
    /// Provides the descriptors of the objects that navigation groups show.
    /// </summary>
    public interface INavigationGroupDescriptorsProvider
    {
    }
}
