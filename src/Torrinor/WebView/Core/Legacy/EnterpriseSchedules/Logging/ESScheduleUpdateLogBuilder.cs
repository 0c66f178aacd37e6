namespace Torrinor.WebView.Core.Legacy.EnterpriseSchedules.Logging
{
    using RCWebViewDBLibrary.Components.Audit_Log.Logging;
    using RCWebViewDBLibrary.Components.AuditLogging;
    using RCWebViewDBLibrary.Database_Accessors;

    /// <summary>
    /// Builds the audit log entries of schedules that the events of an enterprise schedule could
    /// not be saved to. The object of an entry is the schedule object on its system.
    /// </summary>
    public class ESScheduleUpdateLogBuilder : AuditLogBuilder, IESScheduleUpdateLogBuilder
    {
        public ESScheduleUpdateLogBuilder(IDatabaseAccessor databaseAccessor)
            : base(databaseAccessor)
        {
        }

        public void InsufficientRightsToUpdate(int systemId, string mnemonic)
        {
            this.StartSystemObjectEntry((int)ActionReference.ScheduleUpdateRefused, systemId, null, mnemonic, EnterpriseSchedulerDBAccessor.GetScheduleNameByMne(mnemonic, systemId)).Message = "Insufficient access rights";
        }

        public void ScheduleUpdatedWithErrors(int systemId, string mnemonic, string errorDetails)
        {
            this.StartSystemObjectEntry((int)ActionReference.ScheduleUpdatedWithErrors, systemId, null, mnemonic, EnterpriseSchedulerDBAccessor.GetScheduleNameByMne(mnemonic, systemId)).Message = errorDetails;
        }
    }
}
