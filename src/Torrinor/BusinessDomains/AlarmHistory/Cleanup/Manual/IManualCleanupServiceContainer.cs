namespace Torrinor.BusinessDomains.AlarmHistory.Cleanup.Manual
{
    /// <summary>
    /// Holds the services that a manual cleanup of the alarm history uses.
    /// </summary>
    public interface IManualCleanupServiceContainer
    {
        IManualCleanupAuditLogger AuditLogger { get; }

        IExceptionLogger ExceptionLogger { get; }

        IAlarmHistoryDataAccessor HistoryDataAccessor { get; }

        IAlarmHistorySystemAccessValidator SystemAccessValidator { get; }
    }
}
