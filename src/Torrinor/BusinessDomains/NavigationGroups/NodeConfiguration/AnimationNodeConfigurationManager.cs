namespace Torrinor.BusinessDomains.NavigationGroups.NodeConfiguration
{
    /// <summary>
    /// Manages the configuration of the animation nodes of navigation groups.
    /// </summary>
    public class AnimationNodeConfigurationManager : IAnimationNodeConfigurationManager
    {
        private readonly IAnimationNodeDataAccessorFactory dataAccessorFactory;

        /// <summary>
        /// Initializes a new instance of the <see cref="AnimationNodeConfigurationManager"/> class.
        /// </summary>
        /// <param name="dataAccessorFactory">
        /// Creates the accessors of the animation nodes.
        /// </param>
        public AnimationNodeConfigurationManager(IAnimationNodeDataAccessorFactory dataAccessorFactory)
        {
            this.dataAccessorFactory = dataAccessorFactory;
        }
    }
}
