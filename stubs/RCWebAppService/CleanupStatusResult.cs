// Part of the stand-in for the client of the web application's service (see ESUtilitiesClient.cs):
// the data contract of a cleanup's progress.

namespace Torrinor.WebView.Core.Legacy.RCWebAppService
{
    /// <summary>
    /// The progress of an enterprise schedule's cleanup.
    /// </summary>
    public class CleanupStatusResult
    {
        public int totalSchedules { get; set; }

        public int completeSchedules { get; set; }

        public CleanupError[] errors { get; set; }
    }
}
