namespace Torrinor.BusinessDomains.AlarmHistory.Cleanup.Automatic
{
    /// <summary>
    /// Writes the changes of the configuration of the automatic alarm history cleanup to the audit
    /// log.
    /// </summary>
    public interface IConfigurationChangeAuditLogger
    {
    }
}
