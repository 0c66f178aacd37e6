namespace Torrinor.CrossCuttingServices.FileIO
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Reads and writes files and folders of the file system.
    /// </summary>
    public class FileSystemAccessor : IFileSystemReader, IFileSystemWriter
    {
        /// <summary>
        /// The paths of the folders in the folder; none when the folder does not exist.
        /// </summary>
        public IEnumerable<string> GetDirectories(string path)
        {
            return Directory.Exists(path) ? Directory.GetDirectories(path) : Enumerable.Empty<string>();
        }

        /// <summary>
        /// The paths of the files in the folder that match the pattern; none when the folder does
        /// not exist.
        /// </summary>
        public IEnumerable<string> GetFiles(string path, string searchPattern)
        {
            return Directory.Exists(path) ? Directory.GetFiles(path, searchPattern) : Enumerable.Empty<string>();
        }

        /// <summary>
        /// When the file was last written, in UTC.
        /// </summary>
        public DateTime GetLastWriteTimeUtc(string path)
        {
            return File.GetLastWriteTimeUtc(path);
        }

        /// <summary>
        /// The contents of the file; null when there is no such file.
        /// </summary>
        public async Task<byte[]> ReadAllBytesAsync(string path, CancellationToken token)
        {
            if (!File.Exists(path))
            {
                return null;
            }

            using (FileStream file = File.OpenRead(path))
            using (var contents = new MemoryStream())
            {
                await file.CopyToAsync(contents, 81920, token);
                return contents.ToArray();
            }
        }

        /// <summary>
        /// Writes the file, replacing what it held, and the folders it is in when they are missing.
        /// </summary>
        public async Task WriteAllBytesAsync(string path, byte[] contents, CancellationToken token)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (FileStream file = File.Create(path))
            {
                await file.WriteAsync(contents, 0, contents.Length, token);
            }
        }
    }
}
