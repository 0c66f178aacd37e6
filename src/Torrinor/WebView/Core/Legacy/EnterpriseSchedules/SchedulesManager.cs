namespace Torrinor.WebView.Core.Legacy.EnterpriseSchedules
{
    using System.Collections.Generic;
    using System.Linq;
    using Newtonsoft.Json.Linq;
    using RCWebViewDBLibrary.Database_Accessors;
    using RCWebViewDBLibrary.Models;
    using RCWebviewServiceLib;
    using Torrinor.BusinessDomains.Users.Permissions;

    /// <summary>
    /// The schedules of an enterprise schedule: its schedule tree in the database, and its
    /// schedule objects on the panels, reached through the device service.
    /// </summary>
    public partial class SchedulesManager
    {
        private readonly IUserPermissions userPermissions;

        private readonly int siteId;

        private readonly string sitePath;

        public SchedulesManager(IUserPermissions userPermissions, int siteId, int enterpriseScheduleId, string sitePath)
            : this(siteId, enterpriseScheduleId, sitePath)
        {
            this.userPermissions = userPermissions;
        }

        public SchedulesManager(IUserPermissions userPermissions, int enterpriseScheduleId)
            : this(0, enterpriseScheduleId, null)
        {
            this.userPermissions = userPermissions;
        }

        public SchedulesManager(int siteId, int enterpriseScheduleId, string sitePath)
        {
            this.siteId = siteId;
            this.EntId = enterpriseScheduleId;
            this.sitePath = sitePath;
        }

        /// <summary>
        /// The enterprise schedule.
        /// </summary>
        public int EntId { get; }

        /// <summary>
        /// The schedule tree: its root schedules, each with "id", "systemId", "systemName",
        /// "mnemonic", "name" and the schedules under it ("schedules").
        /// </summary>
        public JArray GetScheduleTree()
        {
            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                var rows = (from tree in databaseAccessor.GetTable<ScheduleTree>()
                            join schedule in databaseAccessor.GetTable<Schedule>() on tree.ScheduleId equals schedule.Id
                            where tree.EnterpriseScheduleId == this.EntId
                            orderby tree.Id
                            select new { tree, schedule }).ToList();
                var systemNames = new Dictionary<int, string>();
                JArray Children(int? parentId) => new JArray(rows.Where(row => row.tree.ParentId == parentId).Select(row => new JObject
                {
                    ["id"] = row.schedule.Id,
                    ["systemId"] = row.schedule.SystemId,
                    ["systemName"] = row.schedule.SystemId == null ? null : systemNames.TryGetValue(row.schedule.SystemId.Value, out string name)
                        ? name : systemNames[row.schedule.SystemId.Value] = GeneralDBAccessor.GetSystemName(row.schedule.SystemId.Value),
                    ["mnemonic"] = row.schedule.ScheduleBacnetMne,
                    ["name"] = row.schedule.Label ?? row.schedule.ScheduleBacnetMne,
                    ["schedules"] = Children(row.tree.Id)
                }));

                return Children(null);
            }
        }

        /// <summary>
        /// Adds the node and the schedules under it ("schedules") to the schedule tree. A schedule
        /// met for the first time is recorded with the node's "name" as its label.
        /// </summary>
        /// <param name="scheduleTreeNode">The node: "systemId", "mnemonic", "name", "schedules".</param>
        /// <param name="error">Receives the error when a node names no schedule.</param>
        /// <param name="type">The data type of the enterprise schedule's values.</param>
        /// <param name="parentMnemonic">The mnemonic of the schedule the node is under; empty at the root.</param>
        /// <param name="parentId">The tree row of the schedule the node is under; -1 at the root.</param>
        /// <returns>200 when saved, 502 when a node names no schedule.</returns>
        public int UpdateScheduleTree(JObject scheduleTreeNode, ref string error, int type, string parentMnemonic, int parentId)
        {
            string mnemonic = (string)scheduleTreeNode["mnemonic"];
            int? systemId = (int?)scheduleTreeNode["systemId"];
            if (string.IsNullOrEmpty(mnemonic) || systemId == null)
            {
                error = "The schedule tree holds a node that is no schedule.";
                return 502;
            }

            int treeId;
            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                Schedule schedule = databaseAccessor.GetTable<Schedule>().FirstOrDefault(row => row.SystemId == systemId && row.ScheduleBacnetMne == mnemonic);
                if (schedule == null)
                {
                    schedule = new Schedule { SystemId = systemId, ScheduleBacnetMne = mnemonic, Label = (string)scheduleTreeNode["name"] };
                    databaseAccessor.GetTable<Schedule>().InsertOnSubmit(schedule);
                    databaseAccessor.SubmitChanges();
                }

                var tree = new ScheduleTree { ScheduleId = schedule.Id, EnterpriseScheduleId = this.EntId, ParentId = parentId < 0 ? (int?)null : parentId };
                databaseAccessor.GetTable<ScheduleTree>().InsertOnSubmit(tree);
                databaseAccessor.SubmitChanges();
                treeId = tree.Id;
            }

            int status = 200;
            foreach (JObject child in (scheduleTreeNode["schedules"] as JArray ?? new JArray()).OfType<JObject>())
            {
                int childStatus = this.UpdateScheduleTree(child, ref error, type, mnemonic, treeId);
                status = childStatus != 200 ? childStatus : status;
            }

            return status;
        }

        /// <summary>
        /// Empties the schedule object on its panel (its weekly and exception schedules) and sets
        /// the data type of its values.
        /// </summary>
        /// <returns>True when done; else the status (504) and error are set.</returns>
        public bool ResetSchedule(int systemId, string mnemonic, int type, ref string error, ref int status, int siteId)
        {
            if (new Webview().ResetSchedule(systemId, mnemonic, type, out string result))
            {
                return true;
            }

            error = result;
            status = 504;
            return false;
        }

        /// <summary>
        /// Whether the schedule object on its panel takes values of the data type.
        /// </summary>
        /// <returns>True when it does; else the status (200 when read, 504 when the object cannot be read) and error are set.</returns>
        public bool ValidateScheduleType(int systemId, string mnemonic, int type, int enterpriseScheduleId, ref string error, ref int status, string processId)
        {
            if (!new Webview().GetScheduleDataType(systemId, mnemonic, out int dataType, out string result))
            {
                error = result;
                status = 504;
                return false;
            }

            if (dataType != type)
            {
                error = "The schedule's data type (" + dataType + ") is not the enterprise schedule's (" + type + ").";
                return false;
            }

            return true;
        }

        /// <summary>
        /// Takes the schedule out of the block and the events made for the block off it, which
        /// are then written to its controller.
        /// </summary>
        /// <returns>True when taken out; false (with the error) when the schedule is unknown.</returns>
        public bool RemoveSchedFromBlock(int blockId, EnterpriseScheduleTreeNode schedule, out string error)
        {
            error = string.Empty;
            int scheduleId = schedule == null ? -1 : EnterpriseSchedulerDBAccessor.GetSchedId(schedule.Mnemonic, schedule.SystemId);
            if (scheduleId == -1)
            {
                error = "Schedule does not exist.";
                return false;
            }

            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                var maps = databaseAccessor.GetTable<ScheduleBlockMap>();
                maps.DeleteAllOnSubmit(maps.Where(map => map.BlockId == blockId && map.ScheduleId == scheduleId));
                var blockEvents = databaseAccessor.GetTable<EventBlockMap>().Where(map => map.BlockId == blockId).Select(map => map.EventId);
                databaseAccessor.GetTable<ScheduleEvent>().DeleteAllOnSubmit(databaseAccessor.GetTable<ScheduleEvent>().Where(made => made.ScheduleId == scheduleId && blockEvents.Contains(made.EventId)));
                databaseAccessor.SubmitChanges();
                return true;
            }
        }

        /// <summary>
        /// Puts the schedule into the block and gives it the events made for the block, which are
        /// then written to its controller.
        /// </summary>
        /// <returns>True when put in; false (with the error) when the schedule is unknown.</returns>
        public bool AddSchedToBlock(int blockId, EnterpriseScheduleTreeNode schedule, out string error, string userName)
        {
            error = string.Empty;
            int scheduleId = schedule == null ? -1 : EnterpriseSchedulerDBAccessor.GetSchedId(schedule.Mnemonic, schedule.SystemId);
            if (scheduleId == -1)
            {
                error = "Schedule does not exist.";
                return false;
            }

            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                if (!databaseAccessor.GetTable<ScheduleBlockMap>().Any(map => map.BlockId == blockId && map.ScheduleId == scheduleId))
                {
                    databaseAccessor.GetTable<ScheduleBlockMap>().InsertOnSubmit(new ScheduleBlockMap { BlockId = blockId, ScheduleId = scheduleId });
                }

                foreach (int eventId in databaseAccessor.GetTable<EventBlockMap>().Where(map => map.BlockId == blockId).Select(map => map.EventId).ToList())
                {
                    if (!databaseAccessor.GetTable<ScheduleEvent>().Any(made => made.ScheduleId == scheduleId && made.EventId == eventId))
                    {
                        databaseAccessor.GetTable<ScheduleEvent>().InsertOnSubmit(new ScheduleEvent { ScheduleId = scheduleId, EventId = eventId });
                    }
                }

                databaseAccessor.SubmitChanges();
            }

            EnterpriseSchedulerDBAccessor.SetScheduleToPending(scheduleId);
            return true;
        }
    }
}
