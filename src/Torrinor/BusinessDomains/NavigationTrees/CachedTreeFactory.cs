namespace Torrinor.BusinessDomains.NavigationTrees
{
    /// <summary>
    /// Builds cached copies of the navigation trees from the stored trees.
    /// </summary>
    public class CachedTreeFactory : ICachedTreeFactory
    {
        private readonly ICachedNavigationTreeAccessor navigationTreeAccessor;

        /// <summary>
        /// Initializes a new instance of the <see cref="CachedTreeFactory"/> class.
        /// </summary>
        /// <param name="navigationTreeAccessor">
        /// Reads the stored navigation trees.
        /// </param>
        public CachedTreeFactory(ICachedNavigationTreeAccessor navigationTreeAccessor)
        {
            this.navigationTreeAccessor = navigationTreeAccessor;
        }

        /// <summary>
        /// A copy of the stored tree as it is now.
        /// </summary>
        public CachedTree Create(int treeId)
        {
            return new CachedTree(treeId, this.navigationTreeAccessor.GetTreeItems(treeId));
        }
    }
}
