namespace Torrinor.CrossCuttingServices.FileSystemUtilities
{
    using System.Drawing;

    /// <summary>
    /// Reads image files.
    /// </summary>
    public interface IFileSystemImageReader
    {
        /// <summary>
        /// The bytes of the file; null when there is no such file.
        /// </summary>
        byte[] ReadImageData(string path);

        /// <summary>
        /// The width and height of the image in the file; empty when there is no such file or it
        /// holds no image.
        /// </summary>
        Size GetImageSize(string path);
    }
}
