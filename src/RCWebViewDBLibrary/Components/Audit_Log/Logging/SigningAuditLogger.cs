namespace RCWebViewDBLibrary.Components.Audit_Log.Logging
{
    /// <summary>
    /// The audit logger the web application is given: writes each entry as one audit log event
    /// through the accessor of its context. The signature rows of the events (AuditLogSignature)
    /// are not written here yet.
    /// </summary>
    public class SigningAuditLogger : IAuditLogger
    {
        private readonly SigningAuditLoggerContext signingAuditLoggerContext;

        /// <summary>
        /// Initializes a new instance of the <see cref="SigningAuditLogger"/> class.
        /// </summary>
        /// <param name="signingAuditLoggerContext">
        /// Gives the accessor of the main database the entries are written through.
        /// </param>
        public SigningAuditLogger(SigningAuditLoggerContext signingAuditLoggerContext)
        {
            this.signingAuditLoggerContext = signingAuditLoggerContext;
        }

        /// <summary>
        /// Writes the entry as one audit log event and submits the changes of the accessor.
        /// </summary>
        public void Log(LogEntry entry)
        {
            new AuditLogger(this.signingAuditLoggerContext.DatabaseAccessor).Log(entry);
        }
    }
}
