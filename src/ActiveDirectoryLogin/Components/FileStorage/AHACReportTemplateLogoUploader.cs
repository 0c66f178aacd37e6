/*
 * Uploads AHAC report logos. The base uploader does the PNG encoding and storage insertion, and
 * this subclass supplies the upload type and a resize to a 60-pixel height.
 */
using RCWebViewDBLibrary.Components.Utilities;
using RCWebViewDBLibrary.Database_Accessors;
using RCWebViewDBLibrary.Models.FileUploads;
using System.Drawing;
using System.IO;

namespace ActiveDirectoryLogin.Components.FileStorage
{
    public class AHACReportTemplateLogoUploader : FileStorageUploader
    {
        private const int LogoHeight = 60;

        public AHACReportTemplateLogoUploader(IDatabaseAccessor databaseAccessor, int siteId) 
            : base(databaseAccessor, siteId)
        {
        }

        /// <summary>
        /// The base constructor reads this property while building its FileInserter, before this
        /// class's constructor runs, so it must return a constant.
        /// </summary>
        protected override UploadType UploadType => UploadType.AHAC;

        protected override Bitmap ResizeImage(Stream imageData)
        {
            // Passes LogoHeight with the "height" mode.
            return ImageResizer.ResizeImage(ResultBitmap: (Bitmap)Bitmap.FromStream(imageData), ntargetWidthOrHeight: LogoHeight, strType: "height");
        }
    }
}
