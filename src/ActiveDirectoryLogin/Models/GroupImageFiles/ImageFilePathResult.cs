using System;
using System.IO;
using System.Security.Cryptography;
using System.Web.Mvc;

namespace ActiveDirectoryLogin.Models.GroupImageFiles
{
    /// <summary>
    /// Serves an image with a one-year public cache lifetime. The ETag is a hash of the file
    /// contents, so a changed file gets a new tag.
    /// </summary>
    public class ImageFilePathResult : FilePathResult
    {
        /// <summary>
        /// 60 * 60 * 24 * 365 = 31,536,000 seconds. Leap days are ignored.
        /// </summary>
        const int SecondsInYear = 60 * 60 * 24 * 365;

        public ImageFilePathResult(string file, string contentType) : base(file, contentType)
        {
        }

        public override void ExecuteResult(ControllerContext context)
        {
            var response = context.HttpContext.Response;

            response.ContentType = this.ContentType;
            // The headers and status are set before WriteFile, which may send them with the body.
            response.AppendHeader("Cache-Control", "public, max-age=" + SecondsInYear);
            response.AppendHeader("ETag", string.Format("\"{0}\"", ETag()));
            response.StatusCode = 200;
            response.StatusDescription = "OK";
            this.WriteFile(response);
        }

        /// <summary>
        /// Returns the Base64 form of the MD5 hash of the whole file. The file is read in full on
        /// every request.
        /// </summary>
        private string ETag()
        {
            var etagString = string.Empty;

            //Saw in error logs where the file is changed and requested at the same time, 
            //ie. the file is deleted while this function is being ran.  Using
            //OpenRead should be fine is the file has been deleted.  
            using (var filestream = File.OpenRead(this.FileName))
            {
                var dataHash = new byte[0];

                dataHash = MD5.Create().ComputeHash(filestream);

                etagString = Convert.ToBase64String(dataHash, 0, dataHash.Length);
            }

            return etagString;
        }
    }
}
