/*
 * Looks up the block and the site of its enterprise schedule, then starts a base-builder entry
 * carrying that site, with the block's name in the point-name field.
 */
namespace RCWebViewDBLibrary.Components.Audit_Log.Logging
{
    using System.Linq;
    using RCWebViewDBLibrary.Components.AuditLogging;
    using RCWebViewDBLibrary.Database_Accessors;
    using RCWebViewDBLibrary.Models;

    /// <summary>
    /// Builds the audit log entries of changes of the blocks of enterprise schedules: the block's
    /// name, on the site of its enterprise schedule.
    /// </summary>
    public class BlockUpdateLogBuilder : AuditLogBuilder, IBlockUpdateLogBuilder
    {
        public BlockUpdateLogBuilder(IDatabaseAccessor databaseAccessor)
            : base(databaseAccessor)
        {
        }

        public void BlockUpdated(int blockId)
        {
            this.StartBlockEntry(ActionReference.BlockUpdated, blockId).Message = "Block updated";
        }

        public void BlockUpdatedWithError(int blockId, string reason)
        {
            // The reason is appended to the message as free text; a null reason leaves just the
            // prefix.
            this.StartBlockEntry(ActionReference.BlockUpdatedWithError, blockId).Message = "Block updated with errors: " + reason;
        }

        private LogEntry StartBlockEntry(ActionReference action, int blockId)
        {
            // The inner join yields nothing for an unknown block id or a block whose enterprise
            // schedule row is missing, so block is null then.
            var block = (from found in this.DatabaseAccessor.GetTable<Block>()
                         join enterpriseSchedule in this.DatabaseAccessor.GetTable<EnterpriseSchedule>() on found.EnterpriseScheduleId equals enterpriseSchedule.Id
                         where found.Id == blockId
                         select new { found.BlockName, enterpriseSchedule.SiteId }).FirstOrDefault();
            LogEntry entry = this.StartEntry((int)action);
            // A block that is not found still gets an entry, with site 0 and an empty name instead
            // of a null-reference failure.
            entry.SiteId = block?.SiteId ?? 0;
            entry.PointName = block?.BlockName ?? string.Empty;
            return entry;
        }
    }
}
