/*
 * Checks a set of priorities here and only passes valid ones to the live-data writer, returning an
 * error text or the writer's own result.
 */
namespace Torrinor.BusinessDomains.SystemObjectProperties.PresentValueOverride
{
    using System.Collections.Generic;
    using System.Linq;
    using Torrinor.BusinessDomains.NavigationGroupLiveData.DataConsumption;

    /// <summary>
    /// Relinquishes priorities of objects' priority arrays through the live-data service; only
    /// the priorities 1 to 16 exist.
    /// </summary>
    public class PriorityArrayRelinquisher : IPRPointPriorityArrayRelinquisher
    {
        private readonly IWriteNavigationGroupLiveData liveDataWriter;

        public PriorityArrayRelinquisher(IWriteNavigationGroupLiveData liveDataWriter)
        {
            this.liveDataWriter = liveDataWriter;
        }

        public string Relinquish(int systemId, string mnemonic, ISet<byte> priorities)
        {
            // Null and empty sets are both refused before the range check, so the writer is never
            // called without a priority.
            if (priorities == null || priorities.Count == 0)
            {
                return "No priority to relinquish";
            }

            // One out-of-range priority, as 17 in {3, 17}, refuses the whole set; 0 is refused
            // too.
            if (priorities.Any(priority => priority < 1 || priority > 16))
            {
                return "Priorities are 1 to 16";
            }

            return this.liveDataWriter.RelinquishPriorities(systemId, mnemonic, priorities);
        }
    }
}
