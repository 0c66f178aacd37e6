namespace RCWebViewDBLibrary.Components.Audit_Log.Logging
{
    using RCWebViewDBLibrary.Database_Accessors;

    /// <summary>
    /// Creates audit loggers.
    /// </summary>
    public class AuditLoggerProvider
    {
        /// <summary>
        /// A logger that writes through the given accessor.
        /// </summary>
        public IAuditLogger GetLogger(IDatabaseAccessor databaseAccessor)
        {
            return new AuditLogger(databaseAccessor);
        }
    }
}
