namespace RCWebViewDBLibrary.Database_Accessors
{
    /// <summary>
    /// Reads the preferences from the DefaultPreference row of the main database, anew on every
    /// call.
    /// </summary>
    public class DefaultPreferencesRetriever : IDefaultPreferencesRetriever
    {
        /// <summary>
        /// Whether the cross-site request forgery check is turned off; false without a row.
        /// </summary>
        public bool GetCSRFDisabled()
        {
            return GeneralDBAccessor.GetCSRFDisabled();
        }

        /// <summary>
        /// Whether the application is reached through a proxy; false without a row.
        /// </summary>
        public bool GetProxyEnabled()
        {
            return GeneralDBAccessor.GetProxyEnabled();
        }

        /// <summary>
        /// Whether on-demand session validation must run; true without a row, as the column's
        /// default is.
        /// </summary>
        public bool IsSessionValidationRequired()
        {
            return GeneralDBAccessor.GetDefaultPreference()?.SessionValidationRequired ?? true;
        }
    }
}
