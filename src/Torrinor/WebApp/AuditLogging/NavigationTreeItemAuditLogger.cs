namespace Torrinor.WebApp.AuditLogging
{
    using RCWebViewDBLibrary.Components.Audit_Log.Logging;
    using Torrinor.BusinessDomains.AuditLogging;

    /// <summary>
    /// Writes the changes of the items of navigation trees to the audit log, with the entries the
    /// log builder makes for the user and address of the current request.
    /// </summary>
    public class NavigationTreeItemAuditLogger : INavigationTreeItemAuditLogger
    {
        private readonly IAuditLogger auditLogger;

        private readonly NavigationTreeLogBuilderWrapper logBuilder;

        private readonly IAuditLoggingContext auditLoggingContext;

        /// <summary>
        /// Initializes a new instance of the <see cref="NavigationTreeItemAuditLogger"/> class.
        /// </summary>
        /// <param name="auditLogger">
        /// Writes the entries to the audit log.
        /// </param>
        /// <param name="logBuilder">
        /// Builds the entries of the tree changes.
        /// </param>
        /// <param name="auditLoggingContext">
        /// The user and address of the current request.
        /// </param>
        public NavigationTreeItemAuditLogger(IAuditLogger auditLogger, NavigationTreeLogBuilderWrapper logBuilder, IAuditLoggingContext auditLoggingContext)
        {
            this.auditLogger = auditLogger;
            this.logBuilder = logBuilder;
            this.auditLoggingContext = auditLoggingContext;
        }

        /// <summary>
        /// The items of the tree were changed, by the user of the request.
        /// </summary>
        public void TreeItemsUpdated(int treeId)
        {
            this.logBuilder.SetRequestInfo(this.auditLoggingContext.IPAddress, this.auditLoggingContext.UserId);
            this.logBuilder.Updated(treeId);
            this.auditLogger.Log(this.logBuilder.LogEntry);
        }
    }
}
