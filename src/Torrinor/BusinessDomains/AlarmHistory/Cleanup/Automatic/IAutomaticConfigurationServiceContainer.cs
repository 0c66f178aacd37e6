namespace Torrinor.BusinessDomains.AlarmHistory.Cleanup.Automatic
{
    /// <summary>
    /// Holds the services that read and save the configuration of the automatic cleanup of the
    /// alarm history.
    /// </summary>
    public interface IAutomaticConfigurationServiceContainer
    {
    }
}
