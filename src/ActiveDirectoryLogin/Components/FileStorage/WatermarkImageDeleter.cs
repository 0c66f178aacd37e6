/*
 * Deletes a stored watermark image after first clearing it from the site watermark setting. The
 * clearer runs before the base deletion from storage.
 */
using RCWebViewDBLibrary.Database_Accessors;
using RCWebViewDBLibrary.Database_Accessors.Watermark;

namespace ActiveDirectoryLogin.Components.FileStorage
{
    public class WatermarkImageDeleter : FileStorageDeleter
    {
        private readonly SiteWatermarkClearer watermarkAccessor;

        public WatermarkImageDeleter(IDatabaseAccessor databaseAccessor, int fileId) : base(databaseAccessor, fileId)
        {
            watermarkAccessor = new SiteWatermarkClearer(databaseAccessor, fileId);
        }

        public override void DeleteFile()
        {
            // The site reference is cleared before the file itself is removed.
            watermarkAccessor.ClearImage();

            base.DeleteFile();
        }
    }
}
