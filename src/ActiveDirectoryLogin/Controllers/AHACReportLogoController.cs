/*
 * Specializes the shared upload controller for report template logos by overriding its upload type
 * and the factories that build the gallery lister, uploader and deleter, each given the database
 * accessor plus a site or file id.
 */
using ActiveDirectoryLogin.Components.FileStorage;
using RCWebViewDBLibrary.Database_Accessors;
using RCWebViewDBLibrary.Models.FileUploads;
using System.Web.Mvc;

namespace ActiveDirectoryLogin.Controllers
{
    /// <summary>
    /// Read-only session state lets ASP.NET run this session's requests concurrently instead of
    /// locking the session.
    /// </summary>
    [SessionState(System.Web.SessionState.SessionStateBehavior.ReadOnly)]
    public class AHACReportLogoController : UploadController
    {
        protected override UploadType UploadType { get; } = UploadType.AHACReportTemplateLogo;
        protected override FilesForGallery CreateGalleryBuilder(IDatabaseAccessor databaseAccessor, int siteId)
        {
            // Passing this.UploadType ties the gallery to the same type the override declares.
            return new FilesForGallery(databaseAccessor, siteId, this.UploadType);
        }
        protected override FileStorageUploader CreateUploader(IDatabaseAccessor databaseAccessor, int siteId)
        {
            return new AHACReportTemplateLogoUploader(databaseAccessor, siteId);
        }
        protected override FileStorageDeleter CreateDeleter(IDatabaseAccessor databaseAccessor, int fileId)
        {
            return new AHACReportLogoDeleter(databaseAccessor, fileId);
        }
    }
}
