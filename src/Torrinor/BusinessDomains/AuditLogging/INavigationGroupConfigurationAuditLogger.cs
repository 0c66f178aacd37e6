namespace Torrinor.BusinessDomains.AuditLogging
{
    using System.Collections.Generic;

    /// <summary>
    /// Writes the changes of the configuration of navigation groups to the audit log; nothing
    /// is written for an empty list of nodes.
    /// </summary>
    public interface INavigationGroupConfigurationAuditLogger
    {
        void NodesAdded(int groupId, IEnumerable<long> nodeIds);

        void NodesUpdated(int groupId, IEnumerable<long> nodeIds);

        void NodesDeleted(int groupId, IEnumerable<long> nodeIds);
    }
}
