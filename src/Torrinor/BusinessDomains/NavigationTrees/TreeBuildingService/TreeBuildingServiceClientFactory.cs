namespace Torrinor.BusinessDomains.NavigationTrees.TreeBuildingService
{
    /// <summary>
    /// Gives clients of the tree-building service.
    /// </summary>
    public class TreeBuildingServiceClientFactory : ITreeBuildingServiceClientFactory
    {
        private readonly ICachedTreeFactory cachedTreeFactory;

        private readonly INavigationTreeItemDatabaseWriter databaseWriter;

        private readonly INavigationTreeCopier treeCopier;

        /// <summary>
        /// Initializes a new instance of the <see cref="TreeBuildingServiceClientFactory"/> class.
        /// </summary>
        /// <param name="cachedTreeFactory">
        /// Builds the copies of the stored trees that the service's sessions edit.
        /// </param>
        /// <param name="databaseWriter">
        /// Stores the trees the sessions save.
        /// </param>
        /// <param name="treeCopier">
        /// Copies stored trees.
        /// </param>
        public TreeBuildingServiceClientFactory(ICachedTreeFactory cachedTreeFactory, INavigationTreeItemDatabaseWriter databaseWriter, INavigationTreeCopier treeCopier)
        {
            this.cachedTreeFactory = cachedTreeFactory;
            this.databaseWriter = databaseWriter;
            this.treeCopier = treeCopier;
        }

        /// <summary>
        /// A client of the tree-building service.
        /// </summary>
        public TreeBuildingServiceClient Get()
        {
            return new TreeBuildingServiceClient(this.cachedTreeFactory, this.databaseWriter, this.treeCopier);
        }
    }
}
