namespace RCWebViewDBLibrary.Models
{
    using System;
    using System.Data.Linq.Mapping;

    /// <summary>
    /// When the panels of a system are backed up automatically.
    /// </summary>
    [Table(Name = "AutoNetworkBackupPreference")]
    public partial class AutoNetworkBackupPreference
    {
        /// <summary>
        /// The time of day, in ticks.
        /// </summary>
        [Column(Name = "Time")]
        private long timeTicks;

        [Column(IsPrimaryKey = true)]
        public int SystemId { get; set; }

        /// <summary>
        /// The start of the backups' file names.
        /// </summary>
        [Column]
        public string FilenamePrefix { get; set; }

        [Column]
        public bool Enabled { get; set; }

        /// <summary>
        /// How often: daily, weekly or monthly.
        /// </summary>
        [Column]
        public int Type { get; set; }

        [Column]
        public int DayOfWeek { get; set; }

        [Column]
        public int DayOfMonth { get; set; }

        /// <summary>
        /// The time of day.
        /// </summary>
        public TimeSpan Time
        {
            get { return TimeSpan.FromTicks(this.timeTicks); }
            set { this.timeTicks = value.Ticks; }
        }
    }
}
