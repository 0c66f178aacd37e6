namespace RCWebViewDBLibrary.Database_Accessors
{
    using System;

    /// <summary>
    /// Creates accessors of the main database from the configured connection.
    /// </summary>
    public class DatabaseAccessProvider : IDatabaseAccessorProvider, IDisposable
    {
        /// <summary>
        /// A new accessor with its own data context; the caller disposes it.
        /// </summary>
        public IDatabaseAccessor Get()
        {
            return new DatabaseAccessor();
        }

        /// <summary>
        /// Releases nothing: the provider holds no connection, and the accessors it gives are
        /// disposed by their callers.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
