namespace Torrinor.BusinessDomains.AlarmHistory
{
    using System;

    /// <summary>
    /// Logs the exceptions of the alarm history services.
    /// </summary>
    public interface IExceptionLogger
    {
        /// <summary>
        /// Records the exception.
        /// </summary>
        void Log(Exception exception);
    }
}
