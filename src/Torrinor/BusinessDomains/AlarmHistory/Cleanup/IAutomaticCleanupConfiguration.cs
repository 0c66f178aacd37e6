namespace Torrinor.BusinessDomains.AlarmHistory.Cleanup
{
    /// <summary>
    /// How the alarm history of a site's systems is cleaned up automatically.
    /// </summary>
    public interface IAutomaticCleanupConfiguration
    {
        bool Enabled { get; }

        /// <summary>
        /// Gets the age in months from which records are deleted.
        /// </summary>
        int? PurgeAgeMonths { get; }

        /// <summary>
        /// Gets the time of day the cleanup runs, "HH:mm".
        /// </summary>
        string PurgeTime24h { get; }

        int SiteId { get; }
    }
}
