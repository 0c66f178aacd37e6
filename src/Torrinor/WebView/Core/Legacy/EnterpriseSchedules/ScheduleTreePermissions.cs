namespace Torrinor.WebView.Core.Legacy.EnterpriseSchedules
{
    using System.Collections.Generic;
    using System.Linq;
    using Newtonsoft.Json.Linq;
    using RCWebViewDBLibrary.Database_Accessors;
    using RCWebViewDBLibrary.Models;

    /// <summary>
    /// What a new schedule tree of an enterprise schedule does to the permissions on its
    /// schedules: the schedules it removes, and who may change them now.
    /// </summary>
    public class ScheduleTreePermissions
    {
        private readonly JArray existingTree;

        private readonly JArray newTree;

        /// <param name="existingTree">The tree as it is saved (see SchedulesManager.GetScheduleTree).</param>
        /// <param name="newTree">The tree as the browser sends it: nodes with "systemId", "mnemonic" and child "schedules".</param>
        /// <param name="enterpriseScheduleId">The enterprise schedule whose trees they are.</param>
        public ScheduleTreePermissions(JArray existingTree, JArray newTree, int enterpriseScheduleId)
        {
            this.existingTree = existingTree ?? new JArray();
            this.newTree = newTree ?? new JArray();
        }

        /// <summary>
        /// The schedules of the saved tree that the new tree leaves out.
        /// </summary>
        public List<int> SchedulesRemoved { get; private set; } = new List<int>();

        /// <summary>
        /// The users who may change a removed schedule themselves.
        /// </summary>
        public List<int> AffectedUsers { get; private set; } = new List<int>();

        /// <summary>
        /// The removed schedules that users or roles may change.
        /// </summary>
        public List<int> AffectedSchedules { get; private set; } = new List<int>();

        /// <summary>
        /// Finds the removed schedules and the users and schedules whose permissions they affect.
        /// </summary>
        /// <returns>
        /// True when no permission is affected.
        /// </returns>
        public bool ValidateScheduleTreePermissions()
        {
            HashSet<int> kept = ScheduleIds(this.newTree);
            this.SchedulesRemoved = ScheduleIds(this.existingTree).Where(scheduleId => !kept.Contains(scheduleId)).ToList();
            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                var userPermissions = databaseAccessor.GetTable<UserSchedulePermission>().Where(permission => this.SchedulesRemoved.Contains(permission.ScheduleId)).ToList();
                var rolePermissions = databaseAccessor.GetTable<RoleSchedulePermission>().Where(permission => this.SchedulesRemoved.Contains(permission.ScheduleId)).ToList();
                this.AffectedUsers = userPermissions.Select(permission => permission.UserId).Distinct().ToList();
                this.AffectedSchedules = userPermissions.Select(permission => permission.ScheduleId)
                    .Concat(rolePermissions.Select(permission => permission.ScheduleId)).Distinct().ToList();
            }

            return this.AffectedUsers.Count == 0 && this.AffectedSchedules.Count == 0;
        }

        /// <summary>
        /// Nobody may change the removed schedules any more.
        /// </summary>
        public void UpdateUsersPermissions()
        {
            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                var userPermissions = databaseAccessor.GetTable<UserSchedulePermission>();
                var rolePermissions = databaseAccessor.GetTable<RoleSchedulePermission>();
                userPermissions.DeleteAllOnSubmit(userPermissions.Where(permission => this.SchedulesRemoved.Contains(permission.ScheduleId)));
                rolePermissions.DeleteAllOnSubmit(rolePermissions.Where(permission => this.SchedulesRemoved.Contains(permission.ScheduleId)));
                databaseAccessor.SubmitChanges();
            }
        }

        private static HashSet<int> ScheduleIds(JArray tree)
        {
            var ids = new HashSet<int>();
            foreach (JObject node in tree.OfType<JObject>())
            {
                int scheduleId = EnterpriseSchedulerDBAccessor.GetSchedId((string)node["mnemonic"], (int?)node["systemId"] ?? -1);
                if (scheduleId != -1)
                {
                    ids.Add(scheduleId);
                }

                ids.UnionWith(ScheduleIds(node["schedules"] as JArray ?? new JArray()));
            }

            return ids;
        }
    }
}
