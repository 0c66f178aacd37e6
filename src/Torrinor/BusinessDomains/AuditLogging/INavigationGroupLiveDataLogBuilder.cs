namespace Torrinor.BusinessDomains.AuditLogging
{
    /// <summary>
    /// Builds the audit log entries of the values written to system objects from navigation groups.
    /// </summary>
    public interface INavigationGroupLiveDataLogBuilder
    {
    }
}
