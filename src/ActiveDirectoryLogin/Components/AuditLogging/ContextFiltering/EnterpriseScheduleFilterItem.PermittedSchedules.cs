using System.Collections.Generic;
using System.Linq;
using RCWebViewDBLibrary.Models;

namespace ActiveDirectoryLogin.Components.AuditLogging.ContextFiltering
{
    public partial class EnterpriseScheduleFilterItem
    {
        /// <summary>
        /// The schedules of this enterprise schedule's tree that lie on the systems assigned to
        /// the user; none for a user without assigned systems, who may access every system.
        /// </summary>
        private List<ObjectFilterItem> GetPermittedSchedulesFilterItems()
        {
            return (from scheduleFromTree in databaseAccessor.GetTable<ScheduleTree>()
                    join schedule in databaseAccessor.GetTable<Schedule>() on scheduleFromTree.ScheduleId equals schedule.Id
                    where scheduleFromTree.EnterpriseScheduleId == EnterpriseScheduleId
                        && databaseAccessor.GetTable<UserSystemAccess>().Any(access => access.UserId == userId && access.SystemId == schedule.SystemId)
                    select new ObjectFilterItem { SystemId = schedule.SystemId, ObjectName = schedule.ScheduleBacnetMne }).ToList();
        }
    }
}
