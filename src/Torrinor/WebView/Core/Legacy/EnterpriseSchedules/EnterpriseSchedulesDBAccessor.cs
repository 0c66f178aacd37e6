namespace Torrinor.WebView.Core.Legacy.EnterpriseSchedules
{
    using System.Collections.Generic;
    using System.Linq;
    using Newtonsoft.Json.Linq;
    using RCWebViewDBLibrary.Database_Accessors;
    using RCWebViewDBLibrary.Models;

    /// <summary>
    /// Reads enterprise schedules and the users' permissions on their schedules.
    /// </summary>
    public static class EnterpriseSchedulesDBAccessor
    {
        /// <summary>
        /// The schedules of the enterprise schedule's tree, each with whether the user may change
        /// it himself ("permitted") and whether a role of his lets him ("fromRole").
        /// </summary>
        /// <param name="userId">The user.</param>
        /// <param name="enterpriseScheduleId">The enterprise schedule.</param>
        /// <param name="usersRoles">Receives the user's roles.</param>
        public static List<JObject> GetEnterpriseSchedulePermissions(int userId, int enterpriseScheduleId, ref List<RoleIdPairing> usersRoles)
        {
            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                List<Role> roles = (from userRole in databaseAccessor.GetTable<UserRole>()
                                    join role in databaseAccessor.GetTable<Role>() on userRole.RoleId equals role.Id
                                    where userRole.UserId == userId
                                    select role).ToList();
                usersRoles = roles.Select(role => new RoleIdPairing(role)).ToList();
                List<int> roleIds = roles.Select(role => role.Id).ToList();
                var own = new HashSet<int>(databaseAccessor.GetTable<UserSchedulePermission>().Where(permission => permission.UserId == userId).Select(permission => permission.ScheduleId));
                var fromRoles = new HashSet<int>(databaseAccessor.GetTable<RoleSchedulePermission>().Where(permission => roleIds.Contains(permission.RoleId)).Select(permission => permission.ScheduleId));

                return EnterpriseSchedulerDBAccessor.GetTreeSchedules(enterpriseScheduleId).Select(schedule =>
                {
                    JObject item = EnterpriseSchedulerDBAccessor.ScheduleJson(schedule, own.Contains(schedule.Id));
                    item["fromRole"] = fromRoles.Contains(schedule.Id);
                    return item;
                }).ToList();
            }
        }

        /// <summary>
        /// The schedules of the enterprise schedule's tree as a flat list, each with its parent
        /// ("parentId", null at the root): those visible, or all when none is given.
        /// </summary>
        public static List<JObject> BuildFlatScheduleTree(int enterpriseScheduleId, ISet<int> visibleSchedules)
        {
            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                var nodes = (from tree in databaseAccessor.GetTable<ScheduleTree>()
                             join schedule in databaseAccessor.GetTable<Schedule>() on tree.ScheduleId equals schedule.Id
                             where tree.EnterpriseScheduleId == enterpriseScheduleId
                             orderby tree.Id
                             select new { tree, schedule }).ToList();
                return nodes.Where(node => visibleSchedules == null || visibleSchedules.Count == 0 || visibleSchedules.Contains(node.schedule.Id))
                    .Select(node =>
                    {
                        JObject item = EnterpriseSchedulerDBAccessor.ScheduleJson(node.schedule, true);
                        item["parentId"] = nodes.Where(parent => parent.tree.Id == node.tree.ParentId).Select(parent => (int?)parent.schedule.Id).FirstOrDefault();
                        return item;
                    }).ToList();
            }
        }

        /// <summary>
        /// The enterprise schedule whose tree holds the schedule; null when none does.
        /// </summary>
        public static EnterpriseSchedule GetEnterpriseScheduleByScheduleId(int scheduleId)
        {
            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                return (from tree in databaseAccessor.GetTable<ScheduleTree>()
                        join enterpriseSchedule in databaseAccessor.GetTable<EnterpriseSchedule>() on tree.EnterpriseScheduleId equals enterpriseSchedule.Id
                        where tree.ScheduleId == scheduleId
                        select enterpriseSchedule).FirstOrDefault();
            }
        }
    }
}
