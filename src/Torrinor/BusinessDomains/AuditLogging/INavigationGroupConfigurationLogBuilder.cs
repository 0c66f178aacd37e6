namespace Torrinor.BusinessDomains.AuditLogging
{
    /// <summary>
    /// Builds the audit log entries of the changes of the configuration of navigation groups.
    /// </summary>
    public interface INavigationGroupConfigurationLogBuilder
    {
    }
}
