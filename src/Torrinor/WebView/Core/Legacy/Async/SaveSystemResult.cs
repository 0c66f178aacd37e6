namespace Torrinor.WebView.Core.Legacy.Async
{
    /// <summary>
    /// The result of saving a system: with the system's JSON as saved.
    /// </summary>
    public class SaveSystemResult : TestConnectionResult
    {
        /// <summary>
        /// The system's JSON.
        /// </summary>
        public string Data { get; set; }
    }
}
