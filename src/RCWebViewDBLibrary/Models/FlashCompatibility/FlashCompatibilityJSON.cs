namespace RCWebViewDBLibrary.Models.FlashCompatibility
{
    using System.IO;
    using RCWebViewDBLibrary.Components.File_System;
    using RCWebViewDBLibrary.Components.Registry;

    /// <summary>
    /// The animations of the client content: the compatibility map of its animations
    /// (FlashCompatibility.json in the content folder that the registry names) and the unpacking
    /// of uploaded animation packages (.rca).
    /// </summary>
    public class FlashCompatibilityJSON
    {
        /// <summary>
        /// The registry key (below HKEY_LOCAL_MACHINE) of the client content.
        /// </summary>
        public const string ContentKey = @"SOFTWARE\RC-WebView";

        /// <summary>
        /// The registry value that names the folder of the client content.
        /// </summary>
        public const string ContentFolderValue = "ContentFolder";

        /// <summary>
        /// The name of the compatibility map in the content folder.
        /// </summary>
        public const string MapFileName = "FlashCompatibility.json";

        private readonly WindowsRegistryAccessor registryAccessor;

        private readonly FileSystemAccessor fileSystemAccessor;

        private readonly RCAUnzipper unzipper;

        /// <summary>
        /// Initializes a new instance of the <see cref="FlashCompatibilityJSON"/> class.
        /// </summary>
        public FlashCompatibilityJSON(WindowsRegistryAccessor registryAccessor, FileSystemAccessor fileSystemAccessor, RCAUnzipper unzipper)
        {
            this.registryAccessor = registryAccessor;
            this.fileSystemAccessor = fileSystemAccessor;
            this.unzipper = unzipper;
        }

        /// <summary>
        /// The compatibility map of the client content.
        /// </summary>
        /// <exception cref="FileNotFoundException">The registry names no content folder, or the folder has no map.</exception>
        public byte[] ReadFlashCompatibilityMap()
        {
            string folder = this.registryAccessor.GetValue(FlashCompatibilityJSON.ContentKey, FlashCompatibilityJSON.ContentFolderValue);
            string map = Path.Combine(folder ?? string.Empty, FlashCompatibilityJSON.MapFileName);
            if (string.IsNullOrEmpty(folder) || !this.fileSystemAccessor.FileExists(map))
            {
                throw new FileNotFoundException("The content folder has no compatibility map.", map);
            }

            return this.fileSystemAccessor.ReadAllBytes(map);
        }

        /// <summary>
        /// Unpacks the uploaded animation package that holds the file: a folder of the file's
        /// path named as a package ("pump" for "pump.rca") is unpacked from that package.
        /// </summary>
        /// <param name="file">The path of the file inside the animation folder.</param>
        /// <returns>The path of the unpacked file, or an empty string when no package holds it.</returns>
        public string DecompressAnimation(string file)
        {
            for (string folder = Path.GetDirectoryName(file); !string.IsNullOrEmpty(folder); folder = Path.GetDirectoryName(folder))
            {
                if (this.fileSystemAccessor.FileExists(folder + ".rca"))
                {
                    this.unzipper.Unzip(folder + ".rca", folder);
                    return this.fileSystemAccessor.FileExists(file) ? file : string.Empty;
                }
            }

            return string.Empty;
        }
    }
}
