namespace Torrinor.WebView.Core.Legacy.Async
{
    /// <summary>
    /// The result of adding a system: with the id of the new system (-1 when none was kept).
    /// </summary>
    public class AddSystemResult : TestConnectionResult
    {
        /// <summary>
        /// The id of the new system.
        /// </summary>
        public int NewSystemId { get; set; }
    }
}
