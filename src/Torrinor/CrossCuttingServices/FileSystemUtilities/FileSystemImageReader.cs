namespace Torrinor.CrossCuttingServices.FileSystemUtilities
{
    using System;
    using System.Drawing;
    using System.IO;

    /// <summary>
    /// Reads image files from the file system.
    /// </summary>
    public class FileSystemImageReader : IFileSystemImageReader
    {
        public byte[] ReadImageData(string path)
        {
            return File.Exists(path) ? File.ReadAllBytes(path) : null;
        }

        public Size GetImageSize(string path)
        {
            if (!File.Exists(path))
            {
                return Size.Empty;
            }

            try
            {
                using (Image image = Image.FromFile(path))
                {
                    return image.Size;
                }
            }
            catch (OutOfMemoryException)
            {
                // GDI+ reports a file that holds no image this way.
                return Size.Empty;
            }
        }
    }
}
