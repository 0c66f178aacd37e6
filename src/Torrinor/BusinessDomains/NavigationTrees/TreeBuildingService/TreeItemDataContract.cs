namespace Torrinor.BusinessDomains.NavigationTrees.TreeBuildingService
{
    /// <summary>
    /// A navigation tree item as the tree-building service hands it over.
    /// </summary>
    public class TreeItemDataContract
    {
    }
}
