namespace Torrinor.BusinessDomains.AlarmHistory.Cleanup.Manual
{
    /// <summary>
    /// Writes the manual cleanups of the alarm history to the audit log.
    /// </summary>
    public interface IManualCleanupAuditLogger
    {
    }
}
