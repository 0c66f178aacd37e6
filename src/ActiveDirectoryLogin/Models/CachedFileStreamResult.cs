/*
 * Streams a file to the HTTP response with headers that let clients cache it for a year and
 * revalidate it by a hash of its content. ExecuteResult sets the content type and an optional
 * download name, then adds Cache-Control and an ETag, then calls WriteFile and finally sets status
 * 200. ETag reads the whole stream to hash it, so WriteFile seeks back to the start before
 * copying. The stream must therefore be seekable, and WriteFile disposes it once it has been
 * copied.
 */
using System;
using System.IO;
using System.Net.Mime;
using System.Security.Cryptography;
using System.Web;
using System.Web.Mvc;

namespace ActiveDirectoryLogin.Models {
   public class CachedFileStreamResult : FileStreamResult {
      /// <summary>
      /// 365 days of 86400 seconds each, sent as the Cache-Control max-age.
      /// </summary>
      private const int SecondsInYear = 31536000;
      private const int BufferSize = 4096;

      public CachedFileStreamResult( Stream fileStream, string contentType ) : base( fileStream, contentType ) {
      }

      public override void ExecuteResult( ControllerContext context ) {
         if ( context == null ) throw new ArgumentNullException( nameof( context ) );

         var response = context.HttpContext.Response;
         response.ContentType = ContentType;

         if ( !string.IsNullOrEmpty( FileDownloadName )) {
            var contentDisposition = new ContentDisposition { FileName = FileDownloadName };
            context.HttpContext.Response.AddHeader( "Content-Disposition", contentDisposition.ToString() );
         }

         response.AppendHeader( "Cache-Control", "public, max-age=" + SecondsInYear );
         // ETag has to run before WriteFile, because WriteFile disposes the stream. The hash is
         // wrapped in double quotes to form a quoted entity tag.
         response.AppendHeader( "ETag", $"\"{ETag()}\"" );
         WriteFile( response );

         response.StatusCode = (int)System.Net.HttpStatusCode.OK;
         response.StatusDescription = "OK";
      }

      protected override void WriteFile( HttpResponseBase response ) {
         try {
            using ( FileStream ) {

               // Rewinds the stream, which ETag left at its end after hashing; without this, no
               // bytes would be copied.
               FileStream.Seek( 0, SeekOrigin.Begin );
               var outputStream = response.OutputStream;
               var buffer = new byte[ BufferSize ];
               while ( true ) {
                  var bytesRead = FileStream.Read( buffer, 0, BufferSize );
                  if ( bytesRead == 0 ) {
                     // fin!
                     break;
                  }
                  outputStream.Write( buffer, 0, bytesRead );
               }
            }
         } catch ( Exception ) {
         }
      }

      /// <summary>
      /// Returns the Base64 of the MD5 hash of the whole stream, or an empty string if seeking or
      /// hashing throws. Either way the stream is no longer at its start afterwards.
      /// </summary>
      private string ETag() {
         string eTag = string.Empty;
         try {
            FileStream.Seek( 0, SeekOrigin.Begin );
            byte[] hash = new byte[ 0 ];
            hash = MD5.Create().ComputeHash( FileStream );
            eTag = Convert.ToBase64String( hash, 0, hash.Length );
         } catch ( Exception ) {
         }

         return eTag;
      }
   }
}
