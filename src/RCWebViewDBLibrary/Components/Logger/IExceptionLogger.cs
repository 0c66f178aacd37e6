namespace RCWebViewDBLibrary.Components.Logger
{
    using System;

    /// <summary>
    /// Records exceptions the application caught, so they can be examined later.
    /// </summary>
    public interface IExceptionLogger
    {
        /// <summary>
        /// Records the exception. Logging never throws.
        /// </summary>
        void Log(Exception exception);
    }
}
