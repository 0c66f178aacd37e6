namespace Torrinor.WebView.DataPersistence.Logs
{
    using Torrinor.BusinessDomains.ExceptionLogging;

    /// <summary>
    /// Stores the exceptions that the services log through the exception log context.
    /// </summary>
    public class ExceptionLogAccessor : IExceptionLogDataAccessor
    {
        private readonly ExceptionLogContext exceptionLogContext;

        /// <summary>
        /// Initializes a new instance of the <see cref="ExceptionLogAccessor"/> class.
        /// </summary>
        /// <param name="exceptionLogContext">
        /// Reads and writes the exception log rows.
        /// </param>
        public ExceptionLogAccessor(ExceptionLogContext exceptionLogContext)
        {
            this.exceptionLogContext = exceptionLogContext;
        }

        public void Insert(System.Exception exception)
        {
            this.exceptionLogContext.Insert(exception);
        }
    }
}
