namespace RCWebViewDBLibrary.Models
{
    using System.Data.Linq.Mapping;

    /// <summary>
    /// An alarm notification rule of a site: on which days (one bit a day), for all systems or
    /// those of its AlarmRuleSystem rows, and whether the mails are HTML; its alarm types and
    /// destinations are rows of their own tables.
    /// </summary>
    [Table(Name = "AlarmNotificationRule")]
    public partial class AlarmNotificationRule
    {
        [Column(IsPrimaryKey = true, IsDbGenerated = true)]
        public int Id { get; set; }

        [Column]
        public int SiteId { get; set; }

        /// <summary>
        /// One bit a day of the week.
        /// </summary>
        [Column]
        public byte Days { get; set; }

        [Column]
        public bool AllSystems { get; set; }

        [Column]
        public bool EnableHTML { get; set; }
    }
}
