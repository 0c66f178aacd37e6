/*
 * Records audit log entries for an enterprise schedule being added, having its properties or
 * schedule tree updated, or being deleted. Each public method starts an entry with its action code
 * through the inherited StartEntry, then fills in the object fields and a fixed message. Added,
 * PropertiesUpdated and ScheduleTreeUpdated go through StartScheduleEntry, which reads the
 * enterprise schedule's row to get its name and site. Deleted fills those fields from its
 * arguments instead.
 */
namespace Torrinor.WebView.Core.Legacy.EnterpriseSchedules.Logging
{
    using System.Linq;
    using RCWebViewDBLibrary.Components.Audit_Log.Logging;
    using RCWebViewDBLibrary.Components.AuditLogging;
    using RCWebViewDBLibrary.Database_Accessors;
    using RCWebViewDBLibrary.Models;

    /// <summary>
    /// Builds the audit log entries of the administration of enterprise schedules. The object of
    /// an entry is the enterprise schedule ("EnterpriseSchedule" and its id, with its name) on its
    /// site.
    /// </summary>
    public class ESAdminLogBuilder : AuditLogBuilder, IESAdminLogBuilder
    {
        public ESAdminLogBuilder(IDatabaseAccessor databaseAccessor)
            : base(databaseAccessor)
        {
        }

        public void Added(int enterpriseScheduleId)
        {
            this.StartScheduleEntry(ActionReference.EnterpriseScheduleAdded, enterpriseScheduleId).Message = "Enterprise schedule added";
        }

        public void PropertiesUpdated(int enterpriseScheduleId)
        {
            this.StartScheduleEntry(ActionReference.EnterpriseSchedulePropertiesUpdated, enterpriseScheduleId).Message = "Enterprise schedule properties updated";
        }

        public void ScheduleTreeUpdated(int enterpriseScheduleId, string changeReason)
        {
            LogEntry entry = this.StartScheduleEntry(ActionReference.EnterpriseScheduleTreeUpdated, enterpriseScheduleId);
            entry.Message = "Schedule tree updated";
            // A null or empty reason leaves the reason that StartEntry set on the entry unchanged.
            entry.Reason = string.IsNullOrEmpty(changeReason) ? entry.Reason : changeReason;
        }

        public void Deleted(int siteId, int enterpriseScheduleId, string name)
        {
            // This method fills the entry itself rather than calling StartScheduleEntry, so it
            // makes no database lookup and takes the site and name from the caller.
            LogEntry entry = this.StartEntry((int)ActionReference.EnterpriseScheduleDeleted);
            entry.Mnemonic = "EnterpriseSchedule" + enterpriseScheduleId;
            entry.PointName = name ?? string.Empty;
            entry.SiteId = siteId;
            entry.Message = "Enterprise schedule deleted";
        }

        private LogEntry StartScheduleEntry(ActionReference action, int enterpriseScheduleId)
        {
            // When no row has the id, the lookup yields null and the entry gets an empty name and
            // site 0 rather than failing. Id 7 gives the mnemonic "EnterpriseSchedule7" either
            // way.
            EnterpriseSchedule enterpriseSchedule = this.DatabaseAccessor.GetTable<EnterpriseSchedule>().FirstOrDefault(row => row.Id == enterpriseScheduleId);
            LogEntry entry = this.StartEntry((int)action);
            entry.Mnemonic = "EnterpriseSchedule" + enterpriseScheduleId;
            entry.PointName = enterpriseSchedule?.Name ?? string.Empty;
            entry.SiteId = enterpriseSchedule?.SiteId ?? 0;
            return entry;
        }
    }
}
