/*
 * Holds the user id and client IP address used for audit logging, filled in by InitializeContext
 * from the current user provider and the caller's address.
 */
namespace Torrinor.WebApp.AuditLogging
{
    using System.Web;
    using Torrinor.BusinessDomains.AuditLogging;
    using Torrinor.BusinessDomains.Users;

    public class AuditContext : IAuditLoggingContext
    {
        private readonly ICurrentUserProvider currentUserProvider;

        public AuditContext(
            ICurrentUserProvider currentUserProvider)
        {
            this.currentUserProvider = currentUserProvider;
        }

        public string IPAddress { get; private set; }

        public int UserId { get; private set; }

        public void InitializeContext(HttpSessionStateBase session, string ipAddress)
        {
            // With no current user the id falls back to 0, and until this method runs, UserId is 0
            // and IPAddress is null.
            this.UserId = this.currentUserProvider.GetCurrentUser()?.Id ?? 0;

            this.IPAddress = ipAddress;
        }
    }
}
