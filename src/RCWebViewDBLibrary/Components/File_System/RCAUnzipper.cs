namespace RCWebViewDBLibrary.Components.File_System
{
    using System.IO;
    using System.IO.Compression;

    /// <summary>
    /// Unpacks RC animation packages (.rca files, zip archives).
    /// </summary>
    public class RCAUnzipper
    {
        private readonly FileSystemAccessor fileSystemAccessor;

        /// <summary>
        /// Initializes a new instance of the <see cref="RCAUnzipper"/> class.
        /// </summary>
        public RCAUnzipper(FileSystemAccessor fileSystemAccessor)
        {
            this.fileSystemAccessor = fileSystemAccessor;
        }

        /// <summary>
        /// Unpacks the package's entries into the folder.
        /// </summary>
        /// <param name="package">The package file.</param>
        /// <param name="folder">The folder the entries are written to.</param>
        public void Unzip(string package, string folder)
        {
            string root = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            using (Stream packageStream = this.fileSystemAccessor.OpenRead(package))
            using (var archive = new ZipArchive(packageStream, ZipArchiveMode.Read))
            {
                foreach (ZipArchiveEntry entry in archive.Entries)
                {
                    string target = Path.GetFullPath(Path.Combine(root, entry.FullName.Replace('\\', '/')));
                    if (entry.Name.Length == 0)
                    {
                        continue;
                    }

                    using (Stream source = entry.Open())
                    using (Stream destination = this.fileSystemAccessor.Create(target))
                    {
                        source.CopyTo(destination);
                    }
                }
            }
        }
    }
}
