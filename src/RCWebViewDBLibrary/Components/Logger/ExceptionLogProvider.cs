namespace RCWebViewDBLibrary.Components.Logger
{
    using RCWebViewDBLibrary.Database_Accessors;

    /// <summary>
    /// Hands out the exception logger that stores into the main database.
    /// </summary>
    public class ExceptionLogProvider
    {
        /// <summary>
        /// A logger writing through the accessor; the caller keeps ownership of the accessor.
        /// </summary>
        public IExceptionLogger Get(IDatabaseAccessor databaseAccessor)
        {
            return new ExceptionLogDatabaseStore(databaseAccessor);
        }
    }
}
