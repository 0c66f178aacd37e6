namespace RCWebViewDBLibrary.Models.PointReport.Exceptions
{
    using System;

    /// <summary>
    /// A change of the points reports' summary that cannot be made, with the status it answers.
    /// </summary>
    public class PointReportSummaryException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PointReportSummaryException"/> class.
        /// </summary>
        public PointReportSummaryException(int errorCode, string message)
            : base(message)
        {
            this.ErrorCode = errorCode;
        }

        /// <summary>
        /// Gets the status answered.
        /// </summary>
        public int ErrorCode { get; }
    }
}
