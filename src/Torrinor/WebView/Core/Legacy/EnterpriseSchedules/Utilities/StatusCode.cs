namespace Torrinor.WebView.Core.Legacy.EnterpriseSchedules.Utilities
{
    /// <summary>
    /// The status codes (errStatus) of the enterprise schedule requests.
    /// </summary>
    public enum StatusCode
    {
        Success_200 = 200,
        Error_502 = 502,
        Error_503 = 503,
        Error_504 = 504,
        Warning_Insufficient_Rights_506 = 506,
        Error_508 = 508,
        Processing_510 = 510,
        Hidden_InsufficientAccess519 = 519,
    }
}
