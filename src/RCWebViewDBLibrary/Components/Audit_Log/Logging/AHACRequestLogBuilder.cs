/*
 * Records the answer to an after-hours request as an audit entry on the request's schedule. The
 * schedule is read by its id.
 */
namespace RCWebViewDBLibrary.Components.Audit_Log.Logging
{
    using System.Linq;
    using RCWebViewDBLibrary.Components.AuditLogging;
    using RCWebViewDBLibrary.Database_Accessors;
    using RCWebViewDBLibrary.Models;

    /// <summary>
    /// Builds the audit log entries of the answers to after-hours requests: the request's schedule
    /// and the answer.
    /// </summary>
    public class AHACRequestLogBuilder : AuditLogBuilder, IAHACRequestLogBuilder
    {
        public AHACRequestLogBuilder(IDatabaseAccessor databaseAccessor)
            : base(databaseAccessor)
        {
        }

        public void RequestUpdated(int scheduleId, int status, string rejectReason)
        {
            Schedule schedule = this.DatabaseAccessor.GetTable<Schedule>().FirstOrDefault(found => found.Id == scheduleId);
            // An unknown schedule gives system 0, so the entry's system is null, its site 0 and
            // its mnemonic empty.
            LogEntry entry = this.StartSystemObjectEntry((int)ActionReference.AHACRequestUpdated, schedule?.SystemId ?? 0, null, schedule?.ScheduleBacnetMne, schedule?.Label);
            // Only status 1 counts as an approval. A status of 2 with the reason "closed" logs
            // "Request rejected: closed".
            entry.Message = status == 1 ? "Request approved" : "Request rejected: " + rejectReason;
        }
    }
}
