namespace RCWebViewDBLibrary.Database_Accessors
{
    /// <summary>
    /// Reads the application-wide preferences that the request filters act on.
    /// </summary>
    public interface IDefaultPreferencesRetriever
    {
        /// <summary>
        /// Whether the cross-site request forgery check is turned off.
        /// </summary>
        bool GetCSRFDisabled();

        /// <summary>
        /// Whether the application is reached through a proxy that sets the X-Forwarded headers.
        /// </summary>
        bool GetProxyEnabled();

        /// <summary>
        /// Whether actions that validate the session only on demand must validate it.
        /// </summary>
        bool IsSessionValidationRequired();
    }
}
