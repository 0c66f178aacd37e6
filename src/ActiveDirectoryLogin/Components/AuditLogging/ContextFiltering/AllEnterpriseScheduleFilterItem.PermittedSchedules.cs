using System.Collections.Generic;
using System.Linq;
using RCWebViewDBLibrary.Models;

namespace ActiveDirectoryLogin.Components.AuditLogging.ContextFiltering
{
    public partial class AllEnterpriseScheduleFilterItem
    {
        /// <summary>
        /// The schedules of the trees of the site's enterprise schedules that lie on the systems
        /// assigned to the user; none for a user without assigned systems, who may access every
        /// system.
        /// </summary>
        private List<ObjectFilterItem> GetPermittedSchedulesFilterItems()
        {
            return (from scheduleFromTree in databaseAccessor.GetTable<ScheduleTree>()
                    join enterpriseSchedule in databaseAccessor.GetTable<EnterpriseSchedule>() on scheduleFromTree.EnterpriseScheduleId equals enterpriseSchedule.Id
                    join schedule in databaseAccessor.GetTable<Schedule>() on scheduleFromTree.ScheduleId equals schedule.Id
                    where enterpriseSchedule.SiteId == siteId
                        && databaseAccessor.GetTable<UserSystemAccess>().Any(access => access.UserId == userId && access.SystemId == schedule.SystemId)
                    select new ObjectFilterItem { SystemId = schedule.SystemId, ObjectName = schedule.ScheduleBacnetMne }).ToList();
        }
    }
}
