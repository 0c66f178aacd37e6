// Part of the stand-in for the client of the web application's service (see ESUtilitiesClient.cs):
// the data contract of an error of a cleanup.

namespace Torrinor.WebView.Core.Legacy.RCWebAppService
{
    /// <summary>
    /// A schedule a cleanup failed on, and why.
    /// </summary>
    public class CleanupError
    {
        public string scheduleMne { get; set; }

        public int systemId { get; set; }

        public string error { get; set; }
    }
}
