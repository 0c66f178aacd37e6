namespace RCWebViewDBLibrary.Models
{
    using System.Data.Linq.Mapping;

    /// <summary>
    /// The latest release notes ("What's New") version a user has chosen not to be shown again.
    /// </summary>
    [Table(Name = "WhatsNewOptOut")]
    public partial class WhatsNewOptOut
    {
        [Column(IsPrimaryKey = true)]
        public int UserId { get; set; }

        [Column]
        public string OptOutVersion { get; set; }
    }
}
