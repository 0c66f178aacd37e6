namespace Torrinor.BusinessDomains.NavigationTrees.TreeBuildingService
{
    /// <summary>
    /// Gives the items from which a client's navigation tree is built.
    /// </summary>
    public interface IClientTreeBuildingItemsSource
    {
    }
}
