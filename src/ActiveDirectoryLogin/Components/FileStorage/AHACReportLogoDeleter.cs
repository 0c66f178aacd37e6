/*
 * Deletes a stored file after first clearing it from AHAC reports that use it as their logo. The
 * clearer runs before the base deletion from storage.
 */
using RCWebViewDBLibrary.Database_Accessors;
using RCWebViewDBLibrary.Database_Accessors.AHAC;
using RCWebViewDBLibrary.Database_Accessors.FileStorages;

namespace ActiveDirectoryLogin.Components.FileStorage
{
    public class AHACReportLogoDeleter : FileStorageDeleter
    {
        private readonly AHACReportLogoClearer reportLogoAccessor;

        public AHACReportLogoDeleter(IDatabaseAccessor databaseAccessor, int fileId) : base(databaseAccessor, fileId)
        {
            reportLogoAccessor = new AHACReportLogoClearer(databaseAccessor, fileId);
        }

        public override void DeleteFile()
        {
            // The report references are cleared before the file itself is removed from storage.
            reportLogoAccessor.ClearImageFromReports();

            base.DeleteFile();
        }
    }
}
