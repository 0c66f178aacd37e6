namespace Torrinor.WebApp.AuditLogging
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using RCWebViewDBLibrary.Components.Audit_Log.Logging;
    using Torrinor.BusinessDomains.AuditLogging;

    /// <summary>
    /// Writes the changes of the configuration of navigation groups to the audit log, with the
    /// entries the log builder makes for the user and address of the current request.
    /// </summary>
    public class NavigationGroupConfigurationAuditLogger : INavigationGroupConfigurationAuditLogger
    {
        private readonly IAuditLogger auditLogger;
        private readonly INavigationGroupConfigurationLogBuilder logBuilder;
        private readonly IAuditLoggingContext auditLoggingContext;

        /// <summary>
        /// Initializes a new instance of the <see cref="NavigationGroupConfigurationAuditLogger"/> class.
        /// </summary>
        /// <param name="auditLogger">
        /// Writes the entries to the audit log.
        /// </param>
        /// <param name="logBuilder">
        /// Builds the entries of the configuration changes.
        /// </param>
        /// <param name="auditLoggingContext">
        /// The user and address of the current request.
        /// </param>
        public NavigationGroupConfigurationAuditLogger(IAuditLogger auditLogger, INavigationGroupConfigurationLogBuilder logBuilder, IAuditLoggingContext auditLoggingContext)
        {
            this.auditLogger = auditLogger;
            this.logBuilder = logBuilder;
            this.auditLoggingContext = auditLoggingContext;
        }

        public void NodesAdded(int groupId, IEnumerable<long> nodeIds)
        {
            this.Log(nodeIds, () => this.logBuilder.NodesAdded(groupId, nodeIds));
        }

        public void NodesUpdated(int groupId, IEnumerable<long> nodeIds)
        {
            this.Log(nodeIds, () => this.logBuilder.NodesUpdated(groupId, nodeIds));
        }

        public void NodesDeleted(int groupId, IEnumerable<long> nodeIds)
        {
            this.Log(nodeIds, () => this.logBuilder.NodesDeleted(groupId, nodeIds));
        }

        private void Log(IEnumerable<long> nodeIds, Action buildEntry)
        {
            if (nodeIds.Any())
            {
                buildEntry();
                int userId = this.auditLoggingContext.UserId;
                this.logBuilder.SetRequestInfo(this.auditLoggingContext.IPAddress, userId == 0 ? (int?)null : userId);
                this.auditLogger.Log(this.logBuilder.LogEntry);
            }
        }
    }
}
