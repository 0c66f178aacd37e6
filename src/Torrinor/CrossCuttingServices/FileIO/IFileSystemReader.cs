namespace Torrinor.CrossCuttingServices.FileIO
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Reads files and folders of the file system.
    /// </summary>
    public interface IFileSystemReader
    {
        /// <summary>
        /// The paths of the folders in the folder; none when the folder does not exist.
        /// </summary>
        IEnumerable<string> GetDirectories(string path);

        /// <summary>
        /// The paths of the files in the folder that match the pattern; none when the folder does
        /// not exist.
        /// </summary>
        IEnumerable<string> GetFiles(string path, string searchPattern);

        /// <summary>
        /// When the file was last written, in UTC.
        /// </summary>
        DateTime GetLastWriteTimeUtc(string path);

        /// <summary>
        /// The contents of the file; null when there is no such file.
        /// </summary>
        Task<byte[]> ReadAllBytesAsync(string path, CancellationToken token);
    }
}
