namespace Torrinor.BusinessDomains.Descriptors
{
    using Torrinor.BusinessDomains.NavigationGroups;

    /// <summary>
    /// Provides the descriptors of the objects that navigation groups show.
    /// </summary>
    public class DescriptorsProvider : INavigationGroupDescriptorsProvider
    {
        private readonly IDescriptorsAccessor descriptorsAccessor;

        /// <summary>
        /// Initializes a new instance of the <see cref="DescriptorsProvider"/> class.
        /// </summary>
        /// <param name="descriptorsAccessor">
        /// Reads the descriptors of system objects.
        /// </param>
        public DescriptorsProvider(IDescriptorsAccessor descriptorsAccessor)
        {
            this.descriptorsAccessor = descriptorsAccessor;
        }
    }
}
