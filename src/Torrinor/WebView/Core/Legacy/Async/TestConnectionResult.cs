namespace Torrinor.WebView.Core.Legacy.Async
{
    /// <summary>
    /// The result of an asynchronous task: an HTTP-like status (510 while the task runs) and a
    /// message.
    /// </summary>
    public class TestConnectionResult
    {
        /// <summary>
        /// The status; 510 while the task runs.
        /// </summary>
        public int Status { get; set; }

        /// <summary>
        /// The message of the result.
        /// </summary>
        public string Error { get; set; }
    }
}
