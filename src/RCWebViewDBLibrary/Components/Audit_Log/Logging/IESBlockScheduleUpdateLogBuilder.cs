namespace RCWebViewDBLibrary.Components.Audit_Log.Logging
{
    /// <summary>
    /// Builds the audit log entries of schedules put into and taken out of the blocks of
    /// enterprise schedules.
    /// </summary>
    public interface IESBlockScheduleUpdateLogBuilder : IAuditLogBuilder
    {
        void ScheduleAddedToBlock(int systemId, string mnemonic, string changeReason);

        void ScheduleAddedToBlockError(int systemId, string mnemonic, string error, string changeReason);

        void ScheduleRemovedFromBlock(int systemId, string mnemonic, string changeReason);

        void ScheduleRemovedFromBlockError(int systemId, string mnemonic, string error, string changeReason);
    }
}
