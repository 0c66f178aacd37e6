// Stand-in for the DescriptorManager service (see IDescriptorManagerContract.cs). The service
// keeps its own copy of the systems' descriptors and points reports and reads them again when it
// is told they changed; the program keeps them itself here (the Descriptor table and the jobs'
// report files), so the stand-in counts, per system, the changes it was told of.

using System.Collections.Generic;
using System.ServiceModel;

namespace Stubs.DescriptorManager
{
    /// <summary>
    /// The changes told, per system. One instance serves every call.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class DescriptorManagerStandIn : IDescriptorManagerContract
    {
        private readonly Dictionary<string, int> changes = new Dictionary<string, int>();

        /// <summary>
        /// Counts a change of the system's points reports.
        /// </summary>
        public void PointsReportChanged(int systemId)
        {
            this.Count("pointsReports/" + systemId);
        }

        private void Count(string change)
        {
            lock (this.changes)
            {
                this.changes.TryGetValue(change, out int count);
                this.changes[change] = count + 1;
            }
        }
    }
}
