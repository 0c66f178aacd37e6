namespace RCWebViewDBLibrary.Database_Accessors.Audit_Logging
{
    using RCWebViewDBLibrary.Database_Accessors;

    /// <summary>
    /// Reads the descriptors of the system objects that audit log entries name from the main
    /// database.
    /// </summary>
    public class DescriptorsAccessor : IDescriptorsAccessor
    {
        private readonly IDatabaseAccessor databaseAccessor;

        /// <summary>
        /// Initializes a new instance of the <see cref="DescriptorsAccessor"/> class.
        /// </summary>
        /// <param name="databaseAccessor">
        /// The accessor of the main database; the caller owns it.
        /// </param>
        public DescriptorsAccessor(IDatabaseAccessor databaseAccessor)
        {
            this.databaseAccessor = databaseAccessor;
        }
    }
}
