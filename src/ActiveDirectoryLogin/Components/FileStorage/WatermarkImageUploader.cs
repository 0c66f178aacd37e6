/*
 * Uploads watermark images. The base uploader does the PNG encoding and storage insertion, and
 * this subclass supplies the upload type and a resize to a 200-pixel width.
 */
using RCWebViewDBLibrary.Components.Utilities;
using RCWebViewDBLibrary.Database_Accessors;
using RCWebViewDBLibrary.Models.FileUploads;
using System.Drawing;
using System.IO;

namespace ActiveDirectoryLogin.Components.FileStorage
{
    public class WatermarkImageUploader : FileStorageUploader
    {
        private const int WatermarkWidth = 200;

        public WatermarkImageUploader(IDatabaseAccessor databaseAccessor, int siteId)
            : base(databaseAccessor, siteId)
        {
        }

        /// <summary>
        /// The base constructor reads this property before this constructor runs, so it returns a
        /// constant.
        /// </summary>
        protected override UploadType UploadType => UploadType.Watermark;

        protected override Bitmap ResizeImage(Stream imageData)
        {
            // Passes WatermarkWidth with the "width" mode.
            return ImageResizer.ResizeImage(ResultBitmap: (Bitmap)Bitmap.FromStream(imageData), ntargetWidthOrHeight: WatermarkWidth, strType: "width");
        }

    }
}
