namespace Torrinor.BusinessDomains.AuditLogging
{
    using System.Collections.Generic;
    using Torrinor.BusinessDomains.SystemObjectProperties;

    /// <summary>
    /// Writes the values written to system objects from navigation groups to the audit log.
    /// </summary>
    public interface INavigationGroupLiveDataAuditLogger
    {
        void ValueWritten(int systemId, string mnemonic, ISystemObjectUpdateValues values, string reason);

        void PrioritiesRelinquished(int systemId, string mnemonic, IEnumerable<byte> priorities, string reason);
    }
}
