namespace Torrinor.BusinessDomains.Systems
{
    /// <summary>
    /// The job configuration of a system: the folders of its job.
    /// </summary>
    public interface ISystemJobConfiguration
    {
        /// <summary>
        /// The job's folder, ending with a folder separator, so that sub-folder names are
        /// appended to it (JobDirectory + "bas").
        /// </summary>
        string JobDirectory { get; }

        /// <summary>
        /// The job's picture folder, ending with a folder separator.
        /// </summary>
        string PicFolder { get; }

        /// <summary>
        /// The job file (config.json) in the job's folder.
        /// </summary>
        string JobFilePath { get; }
    }
}
