/*
 * Records audit log entries for a schedule object being added to or removed from a block,
 * including failed attempts that carry the error text. Each public method builds its entry through
 * StartScheduleEntry and then sets a message. StartScheduleEntry sets the system, looks up the
 * system's site, resolves the schedule's name from its mnemonic through the static accessors, and
 * applies the change reason.
 */
namespace Torrinor.WebView.Core.Legacy.EnterpriseSchedules.Logging
{
    using RCWebViewDBLibrary.Components.Audit_Log.Logging;
    using RCWebViewDBLibrary.Components.AuditLogging;
    using RCWebViewDBLibrary.Database_Accessors;

    /// <summary>
    /// Builds the audit log entries of schedules put into and taken out of blocks. The object of
    /// an entry is the schedule object on its system.
    /// </summary>
    public class ESBlockScheduleUpdateLogBuilder : AuditLogBuilder, IESBlockScheduleUpdateLogBuilder
    {
        public ESBlockScheduleUpdateLogBuilder(IDatabaseAccessor databaseAccessor)
            : base(databaseAccessor)
        {
        }

        public void ScheduleAddedToBlock(int systemId, string mnemonic, string changeReason)
        {
            this.StartScheduleEntry(ActionReference.ScheduleAddedToBlock, systemId, mnemonic, changeReason).Message = "Schedule added to block";
        }

        public void ScheduleAddedToBlockError(int systemId, string mnemonic, string error, string changeReason)
        {
            // The message is the fixed prefix followed by the error as passed. For example, an
            // error of "timeout" gives "Schedule not added to block: timeout".
            this.StartScheduleEntry(ActionReference.ScheduleAddedToBlockError, systemId, mnemonic, changeReason).Message = "Schedule not added to block: " + error;
        }

        public void ScheduleRemovedFromBlock(int systemId, string mnemonic, string changeReason)
        {
            this.StartScheduleEntry(ActionReference.ScheduleRemovedFromBlock, systemId, mnemonic, changeReason).Message = "Schedule removed from block";
        }

        public void ScheduleRemovedFromBlockError(int systemId, string mnemonic, string error, string changeReason)
        {
            this.StartScheduleEntry(ActionReference.ScheduleRemovedFromBlockError, systemId, mnemonic, changeReason).Message = "Schedule not removed from block: " + error;
        }

        private LogEntry StartScheduleEntry(ActionReference action, int systemId, string mnemonic, string changeReason)
        {
            LogEntry entry = this.StartEntry((int)action);
            entry.SystemId = systemId;
            // A system the lookup does not find gives site 0 instead of an exception.
            entry.SiteId = GeneralDBAccessor.GetSystem(systemId)?.SiteId ?? 0;
            // A null mnemonic is stored as empty, but the name lookup below still receives the
            // mnemonic exactly as passed.
            entry.Mnemonic = mnemonic ?? string.Empty;
            entry.PointName = EnterpriseSchedulerDBAccessor.GetScheduleNameByMne(mnemonic, systemId);
            // An empty or null reason keeps the reason StartEntry set.
            entry.Reason = string.IsNullOrEmpty(changeReason) ? entry.Reason : changeReason;
            return entry;
        }
    }
}
