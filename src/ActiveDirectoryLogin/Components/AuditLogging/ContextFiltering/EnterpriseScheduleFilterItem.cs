/*
 * Collects audit log mnemonic ids for one enterprise schedule. It starts with logs recorded
 * directly under the mnemonic "EnterpriseSchedule" followed by the schedule id. For a user id of 1
 * or more, it also gathers schedule object filter items and runs them through a ContextFilter. It
 * adds the resulting ids to the direct matches.
 */
using RCWebViewDBLibrary.Database_Accessors;
using RCWebViewDBLibrary.Models;
using System.Collections.Generic;
using System.Linq;

namespace ActiveDirectoryLogin.Components.AuditLogging.ContextFiltering
{
    public partial class EnterpriseScheduleFilterItem : IAuditMnenomicFilterProvider
    {
        private readonly IDatabaseAccessor databaseAccessor;
        private readonly string mnemonic = "EnterpriseSchedule";
        private readonly int siteId;
        private readonly int userId;

        /// <summary>
        /// Constructor for a single, known enterprise schedule.
        /// </summary>
        public EnterpriseScheduleFilterItem(IDatabaseAccessor databaseAccessor, int enterpriseScheduleId, int siteId, int userId)
        {
            this.databaseAccessor = databaseAccessor;
            EnterpriseScheduleId = enterpriseScheduleId;
            this.siteId = siteId;
            this.userId = userId;
        }

        /// <summary>
        /// Leaves EnterpriseScheduleId at 0 until the property is set, so ApplyFilter would search
        /// for "EnterpriseSchedule0".
        /// </summary>
        public EnterpriseScheduleFilterItem(IDatabaseAccessor databaseAccessor, int siteId, int userId)
        {
            this.databaseAccessor = databaseAccessor;
            this.siteId = siteId;
            this.userId = userId;
        }

        public int EnterpriseScheduleId { get; set; }

        public List<int> ApplyFilter()
        {
            List<int> logsIds = null;
            // The mnemonic is built from the prefix and the id; for example, id 7 looks for
            // exactly "EnterpriseSchedule7".
            logsIds = databaseAccessor.GetTable<AuditLogMnemonic>().Where(logMnemonic => logMnemonic.Mnemonic == mnemonic + EnterpriseScheduleId.ToString()).Select(logMnemonic => logMnemonic.Id).ToList();
            List<ObjectFilterItem> objectFilterItems = new List<ObjectFilterItem>();
            // A user id below 1 returns only the direct mnemonic matches.
            if (userId >= 1)
            {
                objectFilterItems = GetPermittedSchedulesFilterItems();
                // This fallback runs only when GetPermittedSchedulesFilterItems returns no items.
                if (objectFilterItems.Count == 0)
                {
                    var scheduleTreeItems = databaseAccessor.GetTable<ScheduleTree>();
                    var schedules = databaseAccessor.GetTable<Schedule>();

                    // Joins schedule tree rows to schedules by ScheduleId and keeps the rows that
                    // belong to this enterprise schedule.
                    var enterpriceScheduleItems = scheduleTreeItems.Join(schedules, scheduleFromTree => scheduleFromTree.ScheduleId, schedule => schedule.Id, (scheduleFromTree, schedule) => new { scheduleFromTree, schedule }).Where(h => h.scheduleFromTree.EnterpriseScheduleId == EnterpriseScheduleId);
                    // Each schedule becomes a filter item holding its system id and its BACnet
                    // mnemonic as the object name.
                    objectFilterItems = enterpriceScheduleItems.Select(h => new ObjectFilterItem { SystemId = h.schedule.SystemId, ObjectName = h.schedule.ScheduleBacnetMne }).ToList();
                }
                if (objectFilterItems.Count > 0)
                {
                    var contextFilter = new ContextFilter(databaseAccessor, siteId, userId, objectFilterItems.ToArray());
                    var filterMatches = new List<int>(contextFilter.ApplyMnemonicFilter());
                    // Context filter ids are appended to the list with AddRange, so no duplicates
                    // are removed here.
                    logsIds.AddRange(filterMatches);
                }
            }
            return logsIds;
        }
    }
}
