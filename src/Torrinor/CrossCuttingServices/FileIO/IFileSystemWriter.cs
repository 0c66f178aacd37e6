namespace Torrinor.CrossCuttingServices.FileIO
{
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Writes files and folders of the file system.
    /// </summary>
    public interface IFileSystemWriter
    {
        /// <summary>
        /// Writes the file, replacing what it held, and the folders it is in when they are missing.
        /// </summary>
        Task WriteAllBytesAsync(string path, byte[] contents, CancellationToken token);
    }
}
