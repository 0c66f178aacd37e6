namespace Torrinor.BusinessDomains.AlarmHistory.Cleanup
{
    using System.Collections.Generic;

    /// <summary>
    /// The cleanup of a site's alarm history as its configuration page shows it.
    /// </summary>
    public interface ICleanupConfiguration
    {
        /// <summary>
        /// Gets the automatic cleanup; null when the site has none configured.
        /// </summary>
        IAutomaticCleanupConfiguration AutomaticConfig { get; }

        IHistorySize HistorySize { get; }

        /// <summary>
        /// Gets the systems whose history the user may clean up.
        /// </summary>
        IEnumerable<IAlarmHistorySystemInfo> PermittedSystems { get; }
    }
}
