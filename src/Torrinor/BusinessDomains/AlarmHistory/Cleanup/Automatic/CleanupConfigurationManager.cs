namespace Torrinor.BusinessDomains.AlarmHistory.Cleanup.Automatic
{
    /// <summary>
    /// Reads and saves the configuration of the automatic cleanup of a site's alarm history with
    /// the services of the container. Saving needs access to every system of the site, whose
    /// history the cleanup deletes, and is audited.
    /// </summary>
    public class CleanupConfigurationManager : ICleanupConfigurationManager
    {
        private readonly IAutomaticConfigurationServiceContainer serviceContainer;

        public CleanupConfigurationManager(IAutomaticConfigurationServiceContainer serviceContainer)
        {
            this.serviceContainer = serviceContainer;
        }

        public ICleanupConfiguration GetSitesCleanupConfiguration(int siteId)
        {
            return new SiteCleanupConfiguration
            {
                AutomaticConfig = this.serviceContainer.HistoryDataAccessor.GetAutomaticCleanupConfiguration(siteId),
                HistorySize = this.serviceContainer.HistoryDataAccessor.GetHistorySize(),
                PermittedSystems = this.serviceContainer.SystemAccessProvider.GetPermittedSystems()
            };
        }

        /// <exception cref="SystemAccessException">
        /// The user may not access every system of the site.
        /// </exception>
        public void SaveCleanupConfiguration(IAutomaticCleanupConfiguration configuration)
        {
            this.serviceContainer.SystemAccessProvider.ValidateSystemsAccess(this.serviceContainer.HistoryDataAccessor.GetSiteSystemIds(configuration.SiteId));
            this.serviceContainer.HistoryDataAccessor.SaveAutomaticCleanupConfiguration(configuration);
            this.serviceContainer.AuditLogger.LogConfigurationChange(configuration);
        }
    }
}
