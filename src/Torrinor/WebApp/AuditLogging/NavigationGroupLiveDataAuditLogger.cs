namespace Torrinor.WebApp.AuditLogging
{
    using RCWebViewDBLibrary.Components.Audit_Log.Logging;
    using Torrinor.BusinessDomains.AuditLogging;

    /// <summary>
    /// Writes the values written to system objects from navigation groups to the audit log, with
    /// the entries the log builder makes for the user and address of the current request.
    /// </summary>
    public class NavigationGroupLiveDataAuditLogger : INavigationGroupLiveDataAuditLogger
    {
        private readonly IAuditLogger auditLogger;

        private readonly INavigationGroupLiveDataLogBuilder logBuilder;

        private readonly IAuditLoggingContext auditLoggingContext;

        /// <summary>
        /// Initializes a new instance of the <see cref="NavigationGroupLiveDataAuditLogger"/> class.
        /// </summary>
        /// <param name="auditLogger">
        /// Writes the entries to the audit log.
        /// </param>
        /// <param name="logBuilder">
        /// Builds the entries of the written values.
        /// </param>
        /// <param name="auditLoggingContext">
        /// The user and address of the current request.
        /// </param>
        public NavigationGroupLiveDataAuditLogger(IAuditLogger auditLogger, INavigationGroupLiveDataLogBuilder logBuilder, IAuditLoggingContext auditLoggingContext)
        {
            this.auditLogger = auditLogger;
            this.logBuilder = logBuilder;
            this.auditLoggingContext = auditLoggingContext;
        }
    }
}
