namespace Torrinor.WebView.DataPersistence.Logs
{
    using RCWebViewDBLibrary.Database_Accessors;
    using Torrinor.BusinessDomains.ExceptionLogging;

    /// <summary>
    /// Creates the accessors of the exception log over a database accessor.
    /// </summary>
    public class ExceptionLoggerFactory
    {
        private readonly IDatabaseAccessor databaseAccessor;

        /// <summary>
        /// Initializes a new instance of the <see cref="ExceptionLoggerFactory"/> class.
        /// </summary>
        /// <param name="databaseAccessor">
        /// The accessor of the main database; the caller owns it.
        /// </param>
        public ExceptionLoggerFactory(IDatabaseAccessor databaseAccessor)
        {
            this.databaseAccessor = databaseAccessor;
        }

        /// <summary>
        /// An accessor of the exception log that writes through the database accessor of this
        /// factory.
        /// </summary>
        /// <returns>
        /// The exception log accessor.
        /// </returns>
        public IExceptionLogDataAccessor GetExceptionLogAccessor()
        {
            return new ExceptionLogAccessor(new ExceptionLogContext(this.databaseAccessor));
        }
    }
}
