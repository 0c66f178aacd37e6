namespace RCWebViewDBLibrary.Database_Accessors.Site_StringEncoding
{
    /// <summary>
    /// The encoding of the texts of a system's panels.
    /// </summary>
    public interface IStringEncoding
    {
        /// <summary>
        /// Whether the panels use their legacy single-byte encoding; else their texts are UTF-8.
        /// </summary>
        bool UseLegacyEncoding();
    }
}
