namespace RCWebViewDBLibrary.Components.ErrorStatuses
{
    /// <summary>
    /// The status codes (errStatus) of the program (CBAS) operations that run in the background;
    /// they reuse the numbers of the other worksheets' codes.
    /// </summary>
    public enum ErrorStatusCBAS
    {
        Success = 200,
        Faulted = 504,
        Pending = 510,
        Cancel = 511,
        Error = 512,
    }
}
