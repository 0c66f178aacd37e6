namespace ActiveDirectoryLogin.Controllers
{
    using System.Collections.Generic;
    using System.Linq;
    using Torrinor.WebView.Core.Legacy.EnterpriseSchedules.Queue;

    /// <summary>
    /// The queue of the site's schedules as the queue page shows it.
    /// </summary>
    public partial class EnterpriseScheduleQueueController
    {
        /// <summary>
        /// The first entries of the site's queue.
        /// </summary>
        protected List<EnterpriseScheduleQueueItem> GetTopQueueData(int siteId, int count)
        {
            return this.GetAllQueueData(siteId).Take(count).ToList();
        }

        /// <summary>
        /// The number of entries of the site's queue.
        /// </summary>
        protected int GetTotalCount(int siteId)
        {
            return this.GetAllQueueData(siteId).Count();
        }
    }
}
