/*
 * Abstract base for controllers that manage uploaded files of one kind. Subclasses supply the
 * deleter, gallery builder and uploader through the factory methods, and the shared actions call
 * them. Each action opens its own database accessor, calls the created component, and wraps the
 * result in a JSON response; the accessor is disposed before the response is sent. GetFile uses
 * FileRetriever directly and does not go through a subclass hook.
 */
using System.Web;
using System.Web.Mvc;
using System.Web.SessionState;
using RCWebViewDBLibrary.Database_Accessors;
using RCWebViewDBLibrary.Database_Accessors.FileStorages;
using RCWebViewDBLibrary.Models.FileUploads;
using ActiveDirectoryLogin.Components.FileStorage;
using Torrinor.MvcInfrastructure;

namespace ActiveDirectoryLogin.Controllers
{
   [SessionState(SessionStateBehavior.ReadOnly)]
   public abstract class UploadController : BaseController
   {
      /// <summary>
      /// Each subclass states which upload category it serves.
      /// </summary>
      protected abstract UploadType UploadType { get; }
      protected abstract FileStorageDeleter CreateDeleter(IDatabaseAccessor databaseAccessor, 
         int fileId);
      protected abstract FilesForGallery CreateGalleryBuilder(IDatabaseAccessor databaseAccessor,
         int siteId);
      protected abstract FileStorageUploader CreateUploader(IDatabaseAccessor databaseAccessor, int siteId);

      [HttpDelete]
      public ActionResult DeleteFileFromGallery(int fileId)
      {
         using(var databaseAccessor = GetDatabaseAccessor())
         {
            CreateDeleter(databaseAccessor, fileId)
               .DeleteFile();
         }

         return SuccessResponse();
      }

      [HttpGet]
      public ActionResult GetFile(int fileId)
      {
         using(var databaseAccessor = GetDatabaseAccessor())
         {
            var file = new FileRetriever(databaseAccessor, fileId).GetFile();
            // The result is built inside the using block, so the retrieved file is read before the
            // accessor is disposed.
            return new JSONResult(new HttpResponseWithData(200, "Success!", file));
         }
      }

      [HttpGet]
      public ActionResult GetFilesForGallery(int siteId)
      {
         using(var databaseAccessor = GetDatabaseAccessor())
         {
            var filesForGallery = CreateGalleryBuilder(databaseAccessor, siteId)
               .GetFilesForGallery();

            return new JSONResult(new HttpResponseWithData(200, "Success!", filesForGallery));
         }
      }

      [HttpPost]
      public ActionResult UploadNewFile(int siteId)
      {
         RCWebViewDBLibrary.Models.ClientFile uploadedFile = null;

         using(var databaseAccessor = GetDatabaseAccessor())
         {
            var uploader = CreateUploader(databaseAccessor, siteId);
            
            // Only the first file in the request is read, and any further posted files are
            // ignored.
            var uploadedFileData = Request.Files[0];
            uploader.UploadResizedImage(uploadedFileData.FileName, uploadedFileData.InputStream);
            
            // The uploaded file is captured before the accessor is disposed. A null here means the
            // uploader produced no file record.
            uploadedFile = uploader.UploadedFile;
         }
         
         if(uploadedFile != null)
         {
            return new JSONResult(new HttpResponseWithData(200, "Success!", uploadedFile));
         }

         // The failure response still goes through JSONResult, with status 508 and null data.
         return new JSONResult(new HttpResponseWithData(508, "Upload failed", uploadedFile));
      }
   }
}
