/*
 * Maps the DefaultPreference table of application-wide flags; the key is not database-generated,
 * so the inserter sets Id.
 */
namespace RCWebViewDBLibrary.Models
{
    using System;
    using System.Data.Linq.Mapping;

    /// <summary>
    /// The application-wide preferences (one row).
    /// </summary>
    [Table(Name = "DefaultPreference")]
    public partial class DefaultPreference
    {
        [Column(IsPrimaryKey = true)]
        public int Id { get; set; }

        [Column]
        public bool CSRFDisabled { get; set; }

        [Column]
        public bool ProxyEnabled { get; set; }

        [Column]
        public bool SessionValidationRequired { get; set; }
    }
}
