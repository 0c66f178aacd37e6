namespace Torrinor.CrossCuttingServices.FileSystemUtilities
{
    /// <summary>
    /// Reads image files from the file system.
    /// </summary>
    public interface IFileSystemImageReader
    {
    }
}
