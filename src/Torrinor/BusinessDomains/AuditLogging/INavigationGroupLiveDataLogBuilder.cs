namespace Torrinor.BusinessDomains.AuditLogging
{
    using System.Collections.Generic;
    using RCWebViewDBLibrary.Components.Audit_Log.Logging;
    using Torrinor.BusinessDomains.SystemObjectProperties;

    /// <summary>
    /// Builds the audit log entries of the values written to system objects from navigation groups.
    /// </summary>
    public interface INavigationGroupLiveDataLogBuilder : IAuditLogBuilder
    {
        void SetRequestInfo(string sourceIp, int? managingUserId, int? approvalUserId, string changeReason);

        void ValueWritten(int systemId, string mnemonic, ISystemObjectUpdateValues values);

        void PrioritiesRelinquished(int systemId, string mnemonic, IEnumerable<byte> priorities);
    }
}
