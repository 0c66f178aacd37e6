namespace RCWebViewDBLibrary.Components.Audit_Log.Logging
{
    /// <summary>
    /// Builds the audit log entries of changes of after-hours report templates.
    /// </summary>
    public interface IAHACReportTemplateLogBuilder : IAuditLogBuilder
    {
        void Added(int templateId);

        void Updated(int templateId);

        /// <summary>
        /// The template was deleted; its row is gone, so its site and name are given.
        /// </summary>
        void Deleted(int siteId, int templateId, string templateName);
    }
}
