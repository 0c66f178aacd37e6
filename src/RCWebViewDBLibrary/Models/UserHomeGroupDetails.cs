namespace RCWebViewDBLibrary.Models
{
    /// <summary>
    /// Where a user lands on a site: the system of its home group, and the group.
    /// </summary>
    public class UserHomeGroupDetails
    {
        /// <summary>
        /// Gets or sets the id of the system the user lands on; 0 when none is set.
        /// </summary>
        public int SystemId { get; set; }

        /// <summary>
        /// Gets or sets the mnemonic of the group the user lands on; empty when none is set.
        /// </summary>
        public string GroupRedirect { get; set; }

        /// <summary>
        /// Gets or sets the name of the group shown, "system: group"; empty when no group is set.
        /// </summary>
        public string DisplayName { get; set; }
    }
}
