namespace RCWebViewDBLibrary.Models
{
    /// <summary>
    /// The statuses the worksheet actions answer.
    /// </summary>
    public enum ErrorStatusCodes
    {
        /// <summary>
        /// Success.
        /// </summary>
        Ok = 200,

        /// <summary>
        /// A worksheet was accepted and handed to the device service to save.
        /// </summary>
        ErrorWorksheetLoaded = 201,

        /// <summary>
        /// An unexpected error.
        /// </summary>
        ErrorUnknown = 504,

        /// <summary>
        /// The device answered with a BACnet error.
        /// </summary>
        ErrorBACnetError = 508,

        /// <summary>
        /// The device service failed.
        /// </summary>
        ErrorBACnetServerError = 513
    }
}
