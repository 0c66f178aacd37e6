namespace RCWebViewDBLibrary.Components.File_System
{
    using System.IO;

    /// <summary>
    /// Reads and writes files of the file system.
    /// </summary>
    public class FileSystemAccessor
    {
        /// <summary>
        /// Whether the file exists.
        /// </summary>
        public bool FileExists(string path)
        {
            return File.Exists(path);
        }

        /// <summary>
        /// The contents of the file.
        /// </summary>
        public byte[] ReadAllBytes(string path)
        {
            return File.ReadAllBytes(path);
        }

        /// <summary>
        /// Opens the file for reading.
        /// </summary>
        public Stream OpenRead(string path)
        {
            return File.OpenRead(path);
        }

        /// <summary>
        /// Creates the file, and its folder when missing, for writing.
        /// </summary>
        public Stream Create(string path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            return File.Create(path);
        }
    }
}
