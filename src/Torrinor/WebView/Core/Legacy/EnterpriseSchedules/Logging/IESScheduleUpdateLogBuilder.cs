namespace Torrinor.WebView.Core.Legacy.EnterpriseSchedules.Logging
{
    using RCWebViewDBLibrary.Components.Audit_Log.Logging;

    /// <summary>
    /// Builds the audit log entries of schedules that the events of an enterprise schedule could
    /// not be saved to.
    /// </summary>
    public interface IESScheduleUpdateLogBuilder : IAuditLogBuilder
    {
        void InsufficientRightsToUpdate(int systemId, string mnemonic);

        void ScheduleUpdatedWithErrors(int systemId, string mnemonic, string errorDetails);
    }
}
