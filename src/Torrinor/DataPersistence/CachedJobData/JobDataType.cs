namespace Torrinor.DataPersistence.CachedJobData
{
    /// <summary>
    /// The kinds of data the job-data cache (the JobData table) holds, each under the id of its
    /// owner: a system, a site, a user or an enterprise schedule.
    /// </summary>
    public enum JobDataType
    {
        /// <summary>
        /// The job (controllers) JSON of a system.
        /// </summary>
        Job = 1,

        /// <summary>
        /// The descriptors JSON of a system.
        /// </summary>
        Descriptors = 2,

        /// <summary>
        /// The device names JSON of a system.
        /// </summary>
        DeviceNames = 3,

        /// <summary>
        /// The alarm configuration JSON of a site.
        /// </summary>
        Alarms = 4,

        /// <summary>
        /// The decimal points JSON of a site.
        /// </summary>
        DecimalPoints = 5,

        /// <summary>
        /// The hyperlink JSON of a system.
        /// </summary>
        Hyperlink = 6,

        /// <summary>
        /// The animation JSON of a system.
        /// </summary>
        AnnimationJSON = 7,

        /// <summary>
        /// The file info XML of a system.
        /// </summary>
        FileInfo = 8,

        /// <summary>
        /// The administration links tree JSON of a user.
        /// </summary>
        AdminNavigationTree = 9,

        /// <summary>
        /// The login page preferences JSON of a site.
        /// </summary>
        RemoteLoginUserPreferences = 10,

        /// <summary>
        /// The schedule tree JSON of an enterprise schedule.
        /// </summary>
        EsScheduleTree = 11
    }
}
