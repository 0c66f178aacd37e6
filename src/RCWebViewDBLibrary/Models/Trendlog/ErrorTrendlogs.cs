namespace RCWebViewDBLibrary.Models.Trendlog
{
    /// <summary>
    /// The status codes (errStatus) of the trendlog requests; they reuse the numbers of the other
    /// worksheets' codes.
    /// </summary>
    public enum ErrorTrendlogs
    {
        SuccessfulRequest = 200,
        UnknownObject = 507,
        SiteSystemCommunicationError = 508,
        FailedToAdd = 509,
        WebViewServiceException = 513,
        InvalidArgument = 517,
        DuplicateDescriptor = 522,
    }
}
