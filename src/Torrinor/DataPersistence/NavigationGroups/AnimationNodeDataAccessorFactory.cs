namespace Torrinor.DataPersistence.NavigationGroups
{
    using Torrinor.BusinessDomains.NavigationGroups.NodeConfiguration;

    /// <summary>
    /// Creates the accessors of the animation nodes of navigation groups in the main database.
    /// </summary>
    public class AnimationNodeDataAccessorFactory : IAnimationNodeDataAccessorFactory
    {
        private readonly INavigationGroupDatabaseContextProvider contextProvider;

        /// <summary>
        /// Initializes a new instance of the <see cref="AnimationNodeDataAccessorFactory"/> class.
        /// </summary>
        /// <param name="contextProvider">
        /// Provides the navigation-group data of the main database.
        /// </param>
        public AnimationNodeDataAccessorFactory(INavigationGroupDatabaseContextProvider contextProvider)
        {
            this.contextProvider = contextProvider;
        }

        public IAnimationNodeDataAccessor GetDataAccessor()
        {
            return new AnimationNodeDatabaseAccessor(this.contextProvider);
        }
    }
}
