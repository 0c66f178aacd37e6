namespace RCWebViewDBLibrary.Database_Accessors
{
    using System.Linq;
    using RCWebViewDBLibrary.Models;
    using Torrinor.BusinessDomains.Systems;
    using Torrinor.BusinessDomains.Users;
    using Torrinor.DataPersistence.CachedJobData;

    /// <summary>
    /// Keeps the job-data cache (the JobData table) current when what it was built from changes:
    /// the records built from the changed data are taken out, and the next read of each builds it
    /// again from its source (every reader builds the data itself when the cache has no record).
    /// </summary>
    public static class JobDataAccessor
    {
        /// <summary>
        /// The kinds of records kept under the id of a system.
        /// </summary>
        private static readonly int[] SystemDataTypes =
        {
            (int)JobDataType.Job, (int)JobDataType.Descriptors, (int)JobDataType.DeviceNames, (int)JobDataType.Hyperlink,
            (int)JobDataType.AnnimationJSON, (int)JobDataType.FileInfo
        };

        /// <summary>
        /// The users of a site changed: the administration link trees (each user's sites, systems
        /// and users) are renewed.
        /// </summary>
        /// <param name="userInfoFactory">
        /// The user info factory.
        /// </param>
        /// <param name="siteId">
        /// The site.
        /// </param>
        public static void InsertSiteUserAdminTreeRecords(IUserInfoFactory userInfoFactory, int siteId)
        {
            JobDataAccessor.Remove((int)JobDataType.AdminNavigationTree);
        }

        /// <summary>
        /// A system changed: the records built from its job (controllers, descriptors, device
        /// names, hyperlinks, animations, file info) are renewed.
        /// </summary>
        /// <param name="jobConfiguration">
        /// The job configuration of the system.
        /// </param>
        public static void InsertSystemJobDataRecords(ISystemJobConfiguration jobConfiguration)
        {
            using (IDatabaseAccessor db = new DatabaseAccessProvider().Get())
            {
                var systemIds = db.GetTable<Systems>().ToList()
                    .Where(system => new SystemJobConfiguration(system.ImagesPath).JobDirectory == jobConfiguration.JobDirectory)
                    .Select(system => system.Id)
                    .ToList();

                db.GetTable<JobData>().DeleteAllOnSubmit(db.GetTable<JobData>().Where(record => systemIds.Contains(record.Id) && JobDataAccessor.SystemDataTypes.Contains(record.DataType)));
                db.SubmitChanges();
            }
        }

        /// <summary>
        /// The configuration of a site changed (a system added, changed or deleted): its alarm,
        /// decimal point and login page records and the administration link trees are renewed.
        /// </summary>
        /// <param name="systemJobConfigurationFactory">
        /// The system job configuration factory.
        /// </param>
        /// <param name="userInfoFactory">
        /// The user info factory.
        /// </param>
        /// <param name="siteId">
        /// The site.
        /// </param>
        public static void InsertSiteConfigRecords(ISystemJobConfigurationFactory systemJobConfigurationFactory, IUserInfoFactory userInfoFactory, int siteId)
        {
            int[] siteDataTypes = { (int)JobDataType.Alarms, (int)JobDataType.DecimalPoints, (int)JobDataType.RemoteLoginUserPreferences };
            using (IDatabaseAccessor db = new DatabaseAccessProvider().Get())
            {
                db.GetTable<JobData>().DeleteAllOnSubmit(db.GetTable<JobData>().Where(record => record.Id == siteId && siteDataTypes.Contains(record.DataType)));
                db.SubmitChanges();
            }

            JobDataAccessor.InsertSiteUserAdminTreeRecords(userInfoFactory, siteId);
        }

        /// <summary>
        /// The systems of a site changed: the schedule trees of the enterprise schedules, which
        /// list the systems, are renewed.
        /// </summary>
        /// <param name="siteId">
        /// The site.
        /// </param>
        public static void InsertSiteEnterprieseScheduleTreeRecords(int siteId)
        {
            JobDataAccessor.Remove((int)JobDataType.EsScheduleTree);
        }

        /// <summary>
        /// The schedule tree of the enterprise schedule changed: its cached record is renewed.
        /// </summary>
        /// <param name="enterpriseScheduleId">
        /// The enterprise schedule.
        /// </param>
        public static void InsertEnterpriseScheduleTreeJobDataRecord(int enterpriseScheduleId)
        {
            using (IDatabaseAccessor db = new DatabaseAccessProvider().Get())
            {
                db.GetTable<JobData>().DeleteAllOnSubmit(db.GetTable<JobData>().Where(record => record.Id == enterpriseScheduleId && record.DataType == (int)JobDataType.EsScheduleTree));
                db.SubmitChanges();
            }
        }

        private static void Remove(int dataType)
        {
            using (IDatabaseAccessor db = new DatabaseAccessProvider().Get())
            {
                db.GetTable<JobData>().DeleteAllOnSubmit(db.GetTable<JobData>().Where(record => record.DataType == dataType));
                db.SubmitChanges();
            }
        }
    }
}
