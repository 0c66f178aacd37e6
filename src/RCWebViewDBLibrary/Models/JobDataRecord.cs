namespace RCWebViewDBLibrary.Models
{
    /// <summary>
    /// Data of a system's job, as it was built: an HTTP-like status and the data.
    /// </summary>
    public class JobDataRecord
    {
        /// <summary>
        /// Gets or sets the status; 200 when built.
        /// </summary>
        public int Status { get; set; }

        /// <summary>
        /// Gets or sets the data.
        /// </summary>
        public string Data { get; set; }
    }
}
