/*
 * Specializes the upload controller for watermark images. The three factory overrides return
 * watermark-specific gallery, uploader and deleter objects, so the inherited actions work on
 * watermark files. An extra action returns a site's watermark file when the site has watermarks
 * enabled.
 */
using System.Web;
using System.Web.Mvc;
using System.Web.SessionState;
using RCWebViewDBLibrary.Database_Accessors;
using RCWebViewDBLibrary.Database_Accessors.FileStorages;
using RCWebViewDBLibrary.Database_Accessors.Watermark;
using RCWebViewDBLibrary.Models.FileUploads;
using ActiveDirectoryLogin.Components.FileStorage;
using Torrinor.MvcInfrastructure;

namespace ActiveDirectoryLogin.Controllers
{
   [SessionState(SessionStateBehavior.ReadOnly)]
   public class WatermarkImageController : UploadController
   {
      protected override UploadType UploadType => UploadType.WatermarkImages;
      
      /// <summary>
      /// Has no verb attribute, so MVC routes any HTTP method to this action.
      /// </summary>
      public ActionResult GetWatermarkForSite(int siteId)
      {
         using(var databaseAccessor = GetDatabaseAccessor())
         {
            var watermarkAccessor = new SiteWatermarkAccessor(databaseAccessor, siteId);
            // When the watermark is disabled, the action falls through to a plain success response
            // with no file data.
            if(watermarkAccessor.HasWatermarkEnabled())
            {
               var file = watermarkAccessor.GetWatermarkClientFile();
               return new JSONResult(new HttpResponseWithData(200, "Success!", file));
            }
         }

         return SuccessResponse();
      }
      
      protected override FilesForGallery CreateGalleryBuilder(IDatabaseAccessor databaseAccessor, 
         int siteId)
      {
         return new WatermarkFilesForGallery(databaseAccessor, siteId);
      }

      protected override FileStorageUploader CreateUploader(IDatabaseAccessor databaseAccessor, int siteId)
      {
         return new WatermarkImageUploader(databaseAccessor, siteId);
      }

      protected override FileStorageDeleter CreateDeleter(IDatabaseAccessor databaseAccessor,
         int fileId)
      {
         return new WatermarkImageDeleter(databaseAccessor, fileId);
      }
   }
}
