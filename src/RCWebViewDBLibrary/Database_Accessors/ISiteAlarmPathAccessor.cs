namespace RCWebViewDBLibrary.Database_Accessors
{
    /// <summary>
    /// Reads where the sites' alarm API is reached.
    /// </summary>
    public interface ISiteAlarmPathAccessor
    {
        /// <summary>
        /// The stored start of the address of the site's alarm API, or null.
        /// </summary>
        string GetAlarmApiBasePath(string sitePath);
    }
}
