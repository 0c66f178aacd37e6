/*
 * Finds the audit mnemonic ids for one local schedule. It maps the schedule id to an enterprise
 * schedule id through ScheduleTree, then reuses an EnterpriseScheduleFilterItem. The mapping runs
 * once, in the constructor, and is written onto the supplied item, so anything else holding that
 * item sees the change. ApplyFilter only delegates.
 */
using System.Collections.Generic;
using System.Linq;
using RCWebViewDBLibrary.Database_Accessors;
using RCWebViewDBLibrary.Models;

namespace ActiveDirectoryLogin.Components.AuditLogging.ContextFiltering
{
    public class AfterHoursReportFilterItem : IAuditMnenomicFilterProvider
    {
        //we need to find the enterprise schedule Id from local bacnetscheduleId
        private readonly IDatabaseAccessor databaseAccessor;
        private readonly EnterpriseScheduleFilterItem enterpriseScheduleFilterItem;

        public AfterHoursReportFilterItem(IDatabaseAccessor databaseAccessor, EnterpriseScheduleFilterItem enterpriseScheduleFilterItem, int bacnetScheduleId)
        {
            this.databaseAccessor = databaseAccessor;
            this.enterpriseScheduleFilterItem = enterpriseScheduleFilterItem;

            // databaseAccessor must already be assigned at this point, because the lookup queries
            // through it.
            this.enterpriseScheduleFilterItem.EnterpriseScheduleId =
                this.GetEnterpriseScheduleId(bacnetScheduleId);
           
        }
        public List<int> ApplyFilter()
        {
            return enterpriseScheduleFilterItem.ApplyFilter();
        }

        /// <summary>
        /// If no ScheduleTree row has this schedule id, FirstOrDefault returns 0, and 0 becomes the
        /// enterprise schedule id.
        /// </summary>
        private int GetEnterpriseScheduleId(int bacnetScheduleId)
        {
            return
                databaseAccessor.GetTable<ScheduleTree>()
                    .Where(st => st.ScheduleId == bacnetScheduleId)
                    .Select(st => st.EnterpriseScheduleId).FirstOrDefault();
        }
    }
}
