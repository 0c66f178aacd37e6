namespace Torrinor.BusinessDomains.AuditLogging
{
    /// <summary>
    /// Writes the values written to system objects from navigation groups to the audit log.
    /// </summary>
    public interface INavigationGroupLiveDataAuditLogger
    {
    }
}
