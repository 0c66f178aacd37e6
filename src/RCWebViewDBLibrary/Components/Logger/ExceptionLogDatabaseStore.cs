namespace RCWebViewDBLibrary.Components.Logger
{
    using System;
    using RCWebViewDBLibrary.Database_Accessors;

    /// <summary>
    /// Records exceptions in the exception log table of the main database.
    /// </summary>
    public class ExceptionLogDatabaseStore : IExceptionLogger
    {
        private readonly IDatabaseAccessor databaseAccessor;

        /// <summary>
        /// The rows are written through the accessor, which the caller owns and disposes.
        /// </summary>
        public ExceptionLogDatabaseStore(IDatabaseAccessor databaseAccessor)
        {
            this.databaseAccessor = databaseAccessor;
        }

        /// <summary>
        /// Writes the exception to the exception log. A failure to log is written to the trace
        /// instead.
        /// </summary>
        public void Log(Exception exception)
        {
            GeneralDBAccessor.InsertException(this.databaseAccessor, exception, null);
        }
    }
}
