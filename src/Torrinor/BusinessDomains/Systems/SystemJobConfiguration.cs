namespace Torrinor.BusinessDomains.Systems
{
    /// <summary>
    /// The job configuration of a system, worked out from the folder of its images (the job's
    /// "pic" folder).
    /// </summary>
    public class SystemJobConfiguration : ISystemJobConfiguration
    {
        /// <summary>
        /// The name of the job's configuration file (its controllers, as JSON) in the job's folder.
        /// </summary>
        public const string JobFileName = "config.json";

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
            char separator = lastSeparator >= 0 ? imagesFolder[lastSeparator] : System.IO.Path.DirectorySeparatorChar;
            this.PicFolder = imagesFolder.Length > 0 ? imagesFolder + separator : string.Empty;
            this.JobFilePath = this.JobDirectory.Length > 0 ? this.JobDirectory + SystemJobConfiguration.JobFileName : string.Empty;
        }

        /// <summary>
        /// The job's folder (the parent of the images folder), ending with its separator; empty
        /// when the system has no images folder.
        /// </summary>
        public string JobDirectory { get; }

        /// <summary>
        /// The folder of the system's images (the job's "pic" folder), ending with its separator;
        /// empty when the system has no images folder.
        /// </summary>
        public string PicFolder { get; }

        /// <summary>
        /// The job's configuration file (<see cref="JobFileName"/> in the job's folder); empty
        /// when the system has no images folder.
        /// </summary>
        public string JobFilePath { get; }
    }
}
