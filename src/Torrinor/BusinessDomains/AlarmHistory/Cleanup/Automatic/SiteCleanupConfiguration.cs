namespace Torrinor.BusinessDomains.AlarmHistory.Cleanup.Automatic
{
    using System.Collections.Generic;

    /// <summary>
    /// The cleanup of a site's alarm history as its configuration page shows it.
    /// </summary>
    public class SiteCleanupConfiguration : ICleanupConfiguration
    {
        public IAutomaticCleanupConfiguration AutomaticConfig { get; set; }

        public IHistorySize HistorySize { get; set; }

        public IEnumerable<IAlarmHistorySystemInfo> PermittedSystems { get; set; }
    }
}
