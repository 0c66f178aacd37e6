using RCWebViewDBLibrary.Database_Accessors;
using RCWebViewDBLibrary.Database_Accessors.FileStorages;
using RCWebViewDBLibrary.Models;
using RCWebViewDBLibrary.Models.FileUploads;
using System.Drawing.Imaging;
using System.IO;
using System.Drawing;

namespace ActiveDirectoryLogin.Components.FileStorage
{
    /// <summary>
    /// Resizes an uploaded image and stores it as a PNG in File Storage.
    /// New classes can be added for new upload types, using ImageResizer for the resizing.
    /// </summary>
    public abstract class FileStorageUploader
    {
        protected abstract UploadType UploadType { get; }
        private readonly FileInserter fileStorageAccessor;

        public FileStorageUploader(IDatabaseAccessor databaseAccessor, int siteId)
        {
            // UploadType is read here, before a subclass constructor runs, so overrides must
            // return a value that needs no subclass state.
            fileStorageAccessor = new FileInserter(databaseAccessor, siteId, UploadType);
        }

        /// <summary>
        /// Null until UploadResizedImage completes; each call replaces it.
        /// </summary>
        public ClientFile UploadedFile { get; private set; }

        protected abstract Bitmap ResizeImage(Stream imageData);

        public void UploadResizedImage(string fileName, Stream imageData)
        {
            Bitmap bmp = ResizeImage(imageData);

            var outputStream = new MemoryStream();
            bmp.Save(outputStream, ImageFormat.Png);

            //Only the file name is stored, so any path is stripped out.
            fileName = Path.GetFileName(fileName);

            UploadedFile = fileStorageAccessor.InsertFile(fileName: fileName, fileData: outputStream, contentType: "image/png");
        }
    }
}
