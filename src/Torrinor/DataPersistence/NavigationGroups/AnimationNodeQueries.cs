namespace Torrinor.DataPersistence.NavigationGroups
{
    using System.Linq;
    using RCWebViewDBLibrary.Database_Accessors;
    using RCWebViewDBLibrary.Models;
    using Torrinor.BusinessDomains.NavigationGroups.NodeConfiguration;

    /// <summary>
    /// Reads the configuration of the animation nodes of navigation groups from the main database.
    /// </summary>
    public class AnimationNodeQueries : IAnimationNodeConfigurationProvider
    {
        private readonly INavigationGroupDatabaseContextProvider contextProvider;

        /// <summary>
        /// Initializes a new instance of the <see cref="AnimationNodeQueries"/> class.
        /// </summary>
        /// <param name="contextProvider">
        /// Provides the navigation-group data of the main database.
        /// </param>
        public AnimationNodeQueries(INavigationGroupDatabaseContextProvider contextProvider)
        {
            this.contextProvider = contextProvider;
        }

        public INodeConfiguration GetAnimationNodeConfiguration(int groupId, long nodeId)
        {
            using (IDatabaseAccessor databaseAccessor = this.contextProvider.GetContext())
            {
                return StoredNodeConfiguration.Read(databaseAccessor, groupId, NavigationGroupNode.AnimationNode, nodeId).FirstOrDefault();
            }
        }
    }
}
