namespace Torrinor.DataPersistence.Descriptors
{
    using RCWebViewDBLibrary.Database_Accessors;

    /// <summary>
    /// Reads the descriptors of system objects from the main database.
    /// </summary>
    public class DescriptorsContext
    {
        private readonly IDatabaseAccessor databaseAccessor;

        /// <summary>
        /// Initializes a new instance of the <see cref="DescriptorsContext"/> class.
        /// </summary>
        /// <param name="databaseAccessor">
        /// The accessor of the main database; the caller owns it.
        /// </param>
        public DescriptorsContext(IDatabaseAccessor databaseAccessor)
        {
            this.databaseAccessor = databaseAccessor;
        }
    }
}
