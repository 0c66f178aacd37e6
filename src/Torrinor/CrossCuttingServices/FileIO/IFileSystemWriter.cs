namespace Torrinor.CrossCuttingServices.FileIO
{
    /// <summary>
    /// Writes files and folders of the file system.
    /// </summary>
    public interface IFileSystemWriter
    {
    }
}
