namespace Torrinor.BusinessDomains.AuditLogging
{
    using RCWebViewDBLibrary.Components.Audit_Log.Logging;

    /// <summary>
    /// Builds the audit log entries of the changes of the configuration of navigation groups.
    /// </summary>
    public interface INavigationGroupConfigurationLogBuilder : INavigationGroupLogBuilder
    {
    }
}
