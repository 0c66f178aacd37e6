namespace Torrinor.BusinessDomains.AlarmHistory.Cleanup.Automatic
{
    /// <summary>
    /// Reads and saves the configuration of the cleanup of the sites' alarm history.
    /// </summary>
    public interface ICleanupConfigurationManager
    {
        ICleanupConfiguration GetSitesCleanupConfiguration(int siteId);

        void SaveCleanupConfiguration(IAutomaticCleanupConfiguration configuration);
    }
}
