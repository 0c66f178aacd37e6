namespace RCWebViewDBLibrary.Models.PointReport.Exceptions
{
    /// <summary>
    /// The system's job has no points reports' summary file (it has no reports yet).
    /// </summary>
    public class SummaryFileMissingException : PointReportSummaryException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SummaryFileMissingException"/> class.
        /// </summary>
        public SummaryFileMissingException(string file)
            : base(514, "The points reports' summary file is missing: " + file)
        {
        }
    }
}
