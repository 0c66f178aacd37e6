namespace Torrinor.BusinessDomains.NavigationTrees.TreeBuildingService
{
    /// <summary>
    /// Gives clients of the tree-building service.
    /// </summary>
    public interface ITreeBuildingServiceClientFactory
    {
        /// <summary>
        /// A client of the tree-building service.
        /// </summary>
        TreeBuildingServiceClient Get();
    }
}
