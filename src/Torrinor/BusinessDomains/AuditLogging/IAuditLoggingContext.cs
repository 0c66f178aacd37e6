namespace Torrinor.BusinessDomains.AuditLogging
{
    using System.Web;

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

        /// <summary>
        /// Takes the user and the IP address of the current request.
        /// </summary>
        void InitializeContext(HttpSessionStateBase session, string ipAddress);
    }
}
