namespace RCWebViewDBLibrary.Database_Accessors
{
    /// <summary>
    /// Creates accessors of the main database from the configured connection.
    /// </summary>
    public class DatabaseAccessProvider : IDatabaseAccessorProvider
    {
        /// <summary>
        /// A new accessor with its own data context; the caller disposes it.
        /// </summary>
        public IDatabaseAccessor Get()
        {
            return new DatabaseAccessor();
        }
    }
}
