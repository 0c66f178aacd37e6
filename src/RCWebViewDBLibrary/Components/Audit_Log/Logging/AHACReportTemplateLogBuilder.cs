/*
 * Records audit entries for after-hours report templates being added, changed or deleted. Added
 * and Updated read the template row by id to fill the entry's site, mnemonic and point name.
 * Deleted takes those values from its caller instead of reading the table. Each method leaves its
 * entry in LogEntry, so request info can be set before or after the call.
 */
namespace RCWebViewDBLibrary.Components.Audit_Log.Logging
{
    using System.Linq;
    using RCWebViewDBLibrary.Components.AuditLogging;
    using RCWebViewDBLibrary.Database_Accessors;
    using RCWebViewDBLibrary.Models;

    /// <summary>
    /// Builds the audit log entries of changes of after-hours report templates. The object of an
    /// entry is the template: its name, on its site.
    /// </summary>
    public class AHACReportTemplateLogBuilder : AuditLogBuilder, IAHACReportTemplateLogBuilder
    {
        public AHACReportTemplateLogBuilder(IDatabaseAccessor databaseAccessor)
            : base(databaseAccessor)
        {
        }

        public void Added(int templateId)
        {
            this.StartTemplateEntry(ActionReference.AHACReportTemplateAdded, templateId).Message = "Report template added";
        }

        public void Updated(int templateId)
        {
            this.StartTemplateEntry(ActionReference.AHACReportTemplateUpdated, templateId).Message = "Report template updated";
        }

        /// <summary>
        /// The site and name come from the caller here; nothing is read from the template table.
        /// </summary>
        public void Deleted(int siteId, int templateId, string templateName)
        {
            LogEntry entry = this.StartEntry((int)ActionReference.AHACReportTemplateDeleted);
            entry.SiteId = siteId;
            // A null name is stored as an empty string, the same as for a template that is not
            // found.
            entry.Mnemonic = templateName ?? string.Empty;
            entry.PointName = templateName ?? string.Empty;
            entry.Message = "Report template deleted";
        }

        private LogEntry StartTemplateEntry(ActionReference action, int templateId)
        {
            // An unknown id gives no failure: the entry gets site 0 and an empty mnemonic and
            // point name.
            AHACReportTemplate template = this.DatabaseAccessor.GetTable<AHACReportTemplate>().FirstOrDefault(row => row.Id == templateId);
            LogEntry entry = this.StartEntry((int)action);
            entry.SiteId = template?.SiteId ?? 0;
            entry.Mnemonic = template?.Name ?? string.Empty;
            entry.PointName = template?.Name ?? string.Empty;
            return entry;
        }
    }
}
