namespace RCWebViewDBLibrary.Models
{
    /// <summary>
    /// Where a user lands on a site: the system of its home group.
    /// </summary>
    public class UserHomeGroupDetails
    {
        /// <summary>
        /// Gets or sets the id of the system the user lands on; 0 when none is set.
        /// </summary>
        public int SystemId { get; set; }

        /// <summary>
        /// Gets or sets the mnemonic of the group the user lands on; empty for none.
        /// </summary>
        public string GroupRedirect { get; set; }
    }
}
