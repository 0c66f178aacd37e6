namespace Torrinor.CrossCuttingServices.FileIO
{
    /// <summary>
    /// Reads and writes files and folders of the file system.
    /// </summary>
    public class FileSystemAccessor : IFileSystemReader, IFileSystemWriter
    {
    }
}
