namespace Torrinor.BusinessDomains.AuditLogging
{
    /// <summary>
    /// Who makes the request that audit log entries are written for, and from where.
    /// </summary>
    public interface IAuditLoggingContext
    {
        /// <summary>
        /// The IP address the request comes from.
        /// </summary>
        string IPAddress { get; }

        /// <summary>
        /// The id of the user who makes the request; 0 when there is none.
        /// </summary>
        int UserId { get; }
    }
}
