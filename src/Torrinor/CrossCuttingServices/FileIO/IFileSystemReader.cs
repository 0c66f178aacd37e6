namespace Torrinor.CrossCuttingServices.FileIO
{
    /// <summary>
    /// Reads files and folders of the file system.
    /// </summary>
    public interface IFileSystemReader
    {
    }
}
