namespace Torrinor.BusinessDomains.AlarmHistory.Cleanup.Automatic
{
    /// <summary>
    /// Holds the services that read and save the configuration of the automatic cleanup of the
    /// alarm history.
    /// </summary>
    public interface IAutomaticConfigurationServiceContainer
    {
        IConfigurationChangeAuditLogger AuditLogger { get; }

        IAlarmHistoryDataAccessor HistoryDataAccessor { get; }

        IAlarmHistorySystemAccessValidator SystemAccessProvider { get; }
    }
}
