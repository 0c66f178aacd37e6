namespace Torrinor.WebApp.BootStrapper.NavigationGroups
{
    using Torrinor.BusinessDomains.NavigationGroups.NodeConfiguration;
    using Torrinor.DataPersistence.NavigationGroups;

    /// <summary>
    /// Creates the updaters that change the animation nodes of navigation groups in the main
    /// database.
    /// </summary>
    public class AnimationNodeUpdaterFactory
    {
        private readonly INavigationGroupDatabaseContextProvider contextProvider;

        public AnimationNodeUpdaterFactory(INavigationGroupDatabaseContextProvider contextProvider)
        {
            this.contextProvider = contextProvider;
        }

        public IAnimationNodeUpdater GetUpdater()
        {
            return new AnimationNodeDatabaseAccessor(this.contextProvider);
        }
    }
}
