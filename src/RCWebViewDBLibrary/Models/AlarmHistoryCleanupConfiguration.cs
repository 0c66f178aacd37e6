namespace RCWebViewDBLibrary.Models
{
    using System.Data.Linq.Mapping;
    using Torrinor.BusinessDomains.AlarmHistory.Cleanup;

    /// <summary>
    /// How the alarm history of a site's systems is cleaned up automatically: whether it is, the
    /// age in months from which records are deleted, and the time of day ("HH:mm") it runs.
    /// </summary>
    [Table(Name = "AlarmHistoryCleanupConfiguration")]
    public partial class AlarmHistoryCleanupConfiguration : IAutomaticCleanupConfiguration
    {
        /// <summary>
        /// The site; 0 for the Admin site, whose configuration covers every system.
        /// </summary>
        [Column(IsPrimaryKey = true)]
        public int SiteId { get; set; }

        [Column]
        public bool Enabled { get; set; }

        [Column]
        public int? PurgeAgeMonths { get; set; }

        [Column]
        public string PurgeTime24h { get; set; }
    }
}
