using System.Collections.Generic;
using System.Linq;
using RCWebViewDBLibrary.Database_Accessors;
using RCWebViewDBLibrary.Models;

namespace ActiveDirectoryLogin.Components.AuditLogging.ContextFiltering
{
    public partial class AllEnterpriseScheduleFilterItem : IAuditMnenomicFilterProvider
    {
        private readonly IDatabaseAccessor databaseAccessor;
        private readonly int siteId;
        private readonly int userId;
        private readonly string mnemonic = "EnterpriseSchedule";

        public AllEnterpriseScheduleFilterItem(IDatabaseAccessor databaseAccessor, int siteId, int userId)
        {
            this.databaseAccessor = databaseAccessor;
            this.siteId = siteId;
            this.userId = userId;

        }
        /// <summary>
        /// Returns IDs of mnemonics starting with "EnterpriseSchedule" plus the mnemonic IDs of the
        /// schedules the user may see, or of all schedules when none are permitted.
        /// </summary>
        public List<int> ApplyFilter()
        {
            List<int> enterpriseSchedGraphics =
               databaseAccessor.GetTable<AuditLogMnemonic>()
                    .Where(logMnemonic => logMnemonic.Mnemonic.StartsWith(mnemonic))
                    .Select(logMnemonic => logMnemonic.Id).ToList();

            List<ObjectFilterItem> filterItems = new List<ObjectFilterItem>();
            // if the user is not the admin, then we can query based in association
            if (userId > 1)
            {
                filterItems = this.GetPermittedSchedulesFilterItems();
            }
            
            // if the user was the admin user OR there are no permitted schedules, then we need to fetch the whole list of mnemonics
            if (filterItems.Count == 0)
            {
                // Each tree row pairs with its own enterprise schedule, and only this site's
                // enterprise schedules are kept.
                filterItems =
                    databaseAccessor.GetTable<ScheduleTree>().Join(
                        databaseAccessor.GetTable<EnterpriseSchedule>().Where(enterpriseSchedule => enterpriseSchedule.SiteId == siteId),
                        scheduleFromTree => scheduleFromTree.EnterpriseScheduleId, enterpriseSchedule => enterpriseSchedule.Id,
                        (scheduleFromTree, enterpriseSchedule) => new {scheduleFromTree, enterpriseSchedule}).Join
                        (databaseAccessor.GetTable<Schedule>(),
                            hold => hold.scheduleFromTree.ScheduleId, schedule => schedule.Id,
                            (@t0, schedule) => new ObjectFilterItem {SystemId = schedule.SystemId, ObjectName = schedule.ScheduleBacnetMne}).ToList();
            }

            // Skipped when even the full list is empty, so no context filter is built from no
            // items.
            if (filterItems.Count > 0)
            {
                List<int> permittedEnterpriseMnemonics =
                    new List<int>(new ContextFilter(databaseAccessor, siteId, userId, filterItems.ToArray()).ApplyMnemonicFilter());

                enterpriseSchedGraphics.AddRange(permittedEnterpriseMnemonics);
            }

            return enterpriseSchedGraphics;
        }
    }
}
