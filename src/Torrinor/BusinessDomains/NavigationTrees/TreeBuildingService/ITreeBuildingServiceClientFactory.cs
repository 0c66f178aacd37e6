namespace Torrinor.BusinessDomains.NavigationTrees.TreeBuildingService
{
    /// <summary>
    /// Gives clients of the tree-building service.
    /// </summary>
    public interface ITreeBuildingServiceClientFactory
    {
    }
}
