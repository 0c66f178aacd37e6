namespace Torrinor.DataPersistence.Descriptors
{
    using RCWebViewDBLibrary.Database_Accessors;

    /// <summary>
    /// Provides descriptor contexts over the main database.
    /// </summary>
    public class DescriptorsContextProvider
    {
        private readonly IDatabaseAccessorProvider databaseAccessorProvider;

        /// <summary>
        /// Initializes a new instance of the <see cref="DescriptorsContextProvider"/> class.
        /// </summary>
        /// <param name="databaseAccessorProvider">
        /// Creates the accessors of the main database.
        /// </param>
        public DescriptorsContextProvider(IDatabaseAccessorProvider databaseAccessorProvider)
        {
            this.databaseAccessorProvider = databaseAccessorProvider;
        }
    }
}
