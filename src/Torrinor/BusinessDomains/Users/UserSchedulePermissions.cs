/*
 * Decides whether a user may change a schedule or a schedule block of an enterprise schedule. The
 * administrator flag is fixed at construction. Each check then asks the database afresh for the
 * schedules granted to the user directly or through his roles, keeping only those within the
 * enterprise schedule's tree.
 */
namespace Torrinor.BusinessDomains.Users
{
    using System.Collections.Generic;
    using System.Linq;
    using RCWebViewDBLibrary.Database_Accessors;
    using RCWebViewDBLibrary.Models;
    using Torrinor.BusinessDomains.Users.Permissions;

    /// <summary>
    /// The schedules a user may change: an administrator of enterprise schedules any; another
    /// user those given him (UserSchedulePermission, RoleSchedulePermission of his roles), or any
    /// of an enterprise schedule where he is given none.
    /// </summary>
    public class UserSchedulePermissions : IUserSchedulePermissions
    {
        private readonly IDatabaseAccessorProvider databaseAccessorProvider;

        private readonly int userId;

        private readonly bool administrator;

        public UserSchedulePermissions(IDatabaseAccessorProvider databaseAccessorProvider, int userId, IUserPermissions userPermissions)
        {
            this.databaseAccessorProvider = databaseAccessorProvider;
            this.userId = userId;
            // A null permission object counts as not an administrator, and the flag is not re-read
            // later.
            this.administrator = userPermissions != null && userPermissions.EntSchedAdminPermission();
        }

        public ISet<int> GetPermittedSchedules(int enterpriseScheduleId)
        {
            using (IDatabaseAccessor databaseAccessor = this.databaseAccessorProvider.Get())
            {
                var roleIds = databaseAccessor.GetTable<UserRole>().Where(userRole => userRole.UserId == this.userId).Select(userRole => userRole.RoleId);
                // Concat keeps duplicates, such as a schedule granted both directly and through a
                // role; the HashSet built below removes them.
                var given = databaseAccessor.GetTable<UserSchedulePermission>().Where(permission => permission.UserId == this.userId).Select(permission => permission.ScheduleId)
                    .Concat(databaseAccessor.GetTable<RoleSchedulePermission>().Where(permission => roleIds.Contains(permission.RoleId)).Select(permission => permission.ScheduleId));
                var tree = databaseAccessor.GetTable<ScheduleTree>().Where(node => node.EnterpriseScheduleId == enterpriseScheduleId).Select(node => node.ScheduleId);
                // ToList runs the composed deferred queries before the accessor is disposed.
                // Example: grants {3, 5, 5} and tree {5, 7} give {5}.
                return new HashSet<int>(given.Where(scheduleId => tree.Contains(scheduleId)).ToList());
            }
        }

        public bool CanUpdateSchedule(int enterpriseScheduleId, int scheduleId)
        {
            ISet<int> permitted = this.GetPermittedSchedules(enterpriseScheduleId);
            // With the grants above, schedule 7 is refused and 5 allowed. If no grant fell inside
            // the tree, the set is empty and every schedule is allowed.
            return this.administrator || permitted.Count == 0 || permitted.Contains(scheduleId);
        }

        public bool CanUpdateBlock(int enterpriseScheduleId, int blockId)
        {
            using (IDatabaseAccessor databaseAccessor = this.databaseAccessorProvider.Get())
            {
                // The ToList runs the query first, because each check opens its own accessor. A
                // block mapped to no schedule gives an empty list, and All then returns true.
                return databaseAccessor.GetTable<ScheduleBlockMap>().Where(map => map.BlockId == blockId).Select(map => map.ScheduleId).ToList()
                    .All(scheduleId => this.CanUpdateSchedule(enterpriseScheduleId, scheduleId));
            }
        }
    }
}
