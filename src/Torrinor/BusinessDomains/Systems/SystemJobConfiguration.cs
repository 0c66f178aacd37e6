namespace Torrinor.BusinessDomains.Systems
{
    /// <summary>
    /// The job configuration of a system, worked out from the folder of its images (the job's
    /// "pic" folder).
    /// </summary>
    public class SystemJobConfiguration : ISystemJobConfiguration
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SystemJobConfiguration"/> class.
        /// </summary>
        /// <param name="imagesPath">
        /// The folder of the system's images, a sub-folder of the job's folder (as "...\Job\pic");
        /// Windows ("\") or Unix ("/") separators.
        /// </param>
        public SystemJobConfiguration(string imagesPath)
        {
            string imagesFolder = (imagesPath ?? string.Empty).TrimEnd('\\', '/');
            int lastSeparator = imagesFolder.LastIndexOfAny(new[] { '\\', '/' });

            this.JobDirectory = lastSeparator >= 0 ? imagesFolder.Substring(0, lastSeparator + 1) : string.Empty;
        }

        /// <summary>
        /// The job's folder (the parent of the images folder), ending with its separator; empty
        /// when the system has no images folder.
        /// </summary>
        public string JobDirectory { get; }
    }
}
