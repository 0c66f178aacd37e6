namespace Torrinor.BusinessDomains.ExceptionLogging
{
    /// <summary>
    /// Stores the exceptions that the services log.
    /// </summary>
    public interface IExceptionLogDataAccessor
    {
        /// <summary>
        /// Stores the exception.
        /// </summary>
        void Insert(System.Exception exception);
    }
}
