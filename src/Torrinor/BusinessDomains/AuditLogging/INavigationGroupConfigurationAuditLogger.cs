namespace Torrinor.BusinessDomains.AuditLogging
{
    /// <summary>
    /// Writes the changes of the configuration of navigation groups to the audit log.
    /// </summary>
    public interface INavigationGroupConfigurationAuditLogger
    {
    }
}
