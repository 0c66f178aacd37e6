namespace Torrinor.DataPersistence.Descriptors
{
    using Torrinor.BusinessDomains.Descriptors;

    /// <summary>
    /// Reads the descriptors of system objects through the descriptors context.
    /// </summary>
    public class DescriptorsAccessor : IDescriptorsAccessor
    {
        private readonly DescriptorsContext descriptorsContext;

        /// <summary>
        /// Initializes a new instance of the <see cref="DescriptorsAccessor"/> class.
        /// </summary>
        /// <param name="descriptorsContext">
        /// Reads the descriptors from the main database.
        /// </param>
        public DescriptorsAccessor(DescriptorsContext descriptorsContext)
        {
            this.descriptorsContext = descriptorsContext;
        }
    }
}
