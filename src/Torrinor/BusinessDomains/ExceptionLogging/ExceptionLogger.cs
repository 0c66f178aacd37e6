namespace Torrinor.BusinessDomains.ExceptionLogging
{
    /// <summary>
    /// Logs the exceptions of the services through the exception log accessor.
    /// </summary>
    public class ExceptionLogger :
        Torrinor.BusinessDomains.AlarmHistory.IExceptionLogger,
        Torrinor.BusinessDomains.Animations.IExceptionLogger,
        Torrinor.BusinessDomains.NavigationGroups.IExceptionLogger,
        Torrinor.BusinessDomains.NavigationTrees.IExceptionLogger
    {
        private readonly IExceptionLogDataAccessor exceptionLogDataAccessor;

        /// <summary>
        /// Initializes a new instance of the <see cref="ExceptionLogger"/> class.
        /// </summary>
        /// <param name="exceptionLogDataAccessor">
        /// Stores the exceptions.
        /// </param>
        public ExceptionLogger(IExceptionLogDataAccessor exceptionLogDataAccessor)
        {
            this.exceptionLogDataAccessor = exceptionLogDataAccessor;
        }

        /// <summary>
        /// Stores the exception.
        /// </summary>
        public void Log(System.Exception exception)
        {
            this.exceptionLogDataAccessor.Insert(exception);
        }
    }
}
