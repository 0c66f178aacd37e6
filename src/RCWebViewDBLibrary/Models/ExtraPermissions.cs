namespace RCWebViewDBLibrary.Models
{
    /// <summary>
    /// Permissions given as values rather than bits.
    /// </summary>
    public class ExtraPermissions
    {
        /// <summary>
        /// Gets or sets the access level.
        /// </summary>
        public int? AccessLevel { get; set; }

        /// <summary>
        /// Gets or sets the minutes of inactivity after which the user is logged off, if set.
        /// </summary>
        public int? AutoLogoffTime { get; set; }
    }
}
