namespace Torrinor.WebView.Core.Legacy.Async
{
    /// <summary>
    /// The result of saving an enterprise schedule's tree: its status and the tree saved (JSON).
    /// </summary>
    public class SaveESResult
    {
        public int Status { get; set; }

        public string Error { get; set; }

        public string Data { get; set; }
    }
}
