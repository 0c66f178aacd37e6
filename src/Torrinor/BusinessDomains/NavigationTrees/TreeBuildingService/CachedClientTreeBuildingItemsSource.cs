namespace Torrinor.BusinessDomains.NavigationTrees.TreeBuildingService
{
    /// <summary>
    /// Gives the items from which a client's navigation tree is built, taken from the cached
    /// trees.
    /// </summary>
    public class CachedClientTreeBuildingItemsSource : IClientTreeBuildingItemsSource
    {
        private readonly ICachedTreeFactory cachedTreeFactory;

        /// <summary>
        /// Initializes a new instance of the <see cref="CachedClientTreeBuildingItemsSource"/>
        /// class.
        /// </summary>
        /// <param name="cachedTreeFactory">
        /// Builds the cached trees.
        /// </param>
        public CachedClientTreeBuildingItemsSource(ICachedTreeFactory cachedTreeFactory)
        {
            this.cachedTreeFactory = cachedTreeFactory;
        }
    }
}
