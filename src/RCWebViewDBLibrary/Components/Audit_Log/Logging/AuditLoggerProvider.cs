namespace RCWebViewDBLibrary.Components.Audit_Log.Logging
{
    using RCWebViewDBLibrary.Database_Accessors;

    /// <summary>
    /// Creates audit loggers.
    /// </summary>
    public class AuditLoggerProvider
    {
        /// <summary>
        /// A logger that writes through the given accessor and signs each entry with its site's
        /// certificate.
        /// </summary>
        public IAuditLogger GetLogger(IDatabaseAccessor databaseAccessor)
        {
            return new SigningAuditLogger(new SigningAuditLoggerContext(databaseAccessor));
        }
    }
}
