namespace Torrinor.WebView.DataPersistence.Logs
{
    using RCWebViewDBLibrary.Database_Accessors;

    /// <summary>
    /// Reads and writes the exception log rows of the main database.
    /// </summary>
    public class ExceptionLogContext
    {
        private readonly IDatabaseAccessor databaseAccessor;

        /// <summary>
        /// Initializes a new instance of the <see cref="ExceptionLogContext"/> class.
        /// </summary>
        /// <param name="databaseAccessor">
        /// The accessor of the main database; the caller owns it.
        /// </param>
        public ExceptionLogContext(IDatabaseAccessor databaseAccessor)
        {
            this.databaseAccessor = databaseAccessor;
        }

        /// <summary>
        /// Adds the exception's row.
        /// </summary>
        public void Insert(System.Exception exception)
        {
            GeneralDBAccessor.InsertException(this.databaseAccessor, exception, null);
        }
    }
}
