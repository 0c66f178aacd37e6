namespace Torrinor.BusinessDomains.AuditLogging
{
    /// <summary>
    /// Builds the audit log entries of the changes of system objects.
    /// </summary>
    public interface ISystemObjectLogBuilder
    {
    }
}
