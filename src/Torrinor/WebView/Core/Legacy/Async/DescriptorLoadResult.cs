namespace Torrinor.WebView.Core.Legacy.Async
{
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// The result of a task that builds a JSON document in the background (descriptors, job,
    /// device names, links): an HTTP-like status (510 while the task runs) and the document.
    /// </summary>
    public class DescriptorLoadResult
    {
        /// <summary>
        /// The status; 510 while the task runs.
        /// </summary>
        public int Status { get; set; }

        /// <summary>
        /// The document built.
        /// </summary>
        public JObject Data { get; set; }
    }
}
