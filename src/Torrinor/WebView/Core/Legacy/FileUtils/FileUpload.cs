namespace Torrinor.WebView.Core.Legacy.FileUtils
{
    using System;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Linq;
    using System.Web;
    using Newtonsoft.Json.Linq;
    using RCWebViewDBLibrary.Components.Utilities;
    using RCWebViewDBLibrary.Database_Accessors;
    using RCWebViewDBLibrary.Models;

    /// <summary>
    /// Keeps the files uploaded for a site in one folder: each is stored under a new encoded name
    /// (a GUID with the file's extension) and recorded as an UploadedFile row with the name it
    /// was uploaded with.
    /// </summary>
    public class FileUpload
    {
        private readonly int siteId;

        private readonly string directory;

        /// <param name="siteId">
        /// The site the files belong to.
        /// </param>
        /// <param name="directory">
        /// The folder the files are stored in.
        /// </param>
        public FileUpload(int siteId, string directory)
        {
            this.siteId = siteId;
            this.directory = directory;
        }

        /// <summary>
        /// Stores the file as it was uploaded.
        /// </summary>
        /// <returns>
        /// The encoded name the file is stored under; empty when it was not stored (status 504).
        /// </returns>
        public string SaveFile(HttpPostedFileBase file, ref int status, ref string errMsg)
        {
            return this.Save(file.FileName, Path.GetExtension(file.FileName), path => file.SaveAs(path), ref status, ref errMsg)?.EncodedFileName ?? string.Empty;
        }

        /// <summary>
        /// Stores the image as a PNG scaled to the width (height 0), to the height (width 0), or to
        /// fit within both.
        /// </summary>
        /// <returns>
        /// "encodeFileName", the name it is stored under, and "id", its UploadedFile row; both null
        /// when it was not stored (status 504).
        /// </returns>
        public JObject SaveResizedImage(HttpPostedFileBase file, int width, int height, ref int status, ref string errMsg)
        {
            UploadedFile saved = this.Save(file.FileName, ".png", path =>
            {
                using (var image = new Bitmap(file.InputStream))
                {
                    bool byWidth = height == 0 || (width != 0 && image.Width * height > image.Height * width);
                    using (Bitmap resized = ImageResizer.ResizeImage(image, byWidth ? width : height, byWidth ? "width" : "height"))
                    {
                        resized.Save(path, ImageFormat.Png);
                    }
                }
            }, ref status, ref errMsg);

            return new JObject { ["encodeFileName"] = saved?.EncodedFileName, ["id"] = saved?.Id };
        }

        /// <summary>
        /// Deletes the site's uploaded file with the id and its record.
        /// </summary>
        /// <returns>
        /// 200 when deleted, 502 when the site has no such file, 504 when deleting failed.
        /// </returns>
        public int DeleteFile(int fileId, ref string errMsg)
        {
            try
            {
                using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
                {
                    UploadedFile uploadedFile = databaseAccessor.GetTable<UploadedFile>().FirstOrDefault(file => file.Id == fileId && file.SiteId == this.siteId);
                    if (uploadedFile == null)
                    {
                        errMsg = "File does not exist.";
                        return 502;
                    }

                    File.Delete(Path.Combine(this.directory, uploadedFile.EncodedFileName));
                    databaseAccessor.GetTable<UploadedFile>().DeleteOnSubmit(uploadedFile);
                    databaseAccessor.SubmitChanges();
                    return 200;
                }
            }
            catch (Exception exception)
            {
                GeneralDBAccessor.InsertException(exception);
                errMsg = exception.Message;
                return 504;
            }
        }

        /// <summary>
        /// Deletes the site's uploaded file with the encoded name and its record, or only its
        /// record.
        /// </summary>
        /// <param name="encodedFileName">
        /// The name the file is stored under.
        /// </param>
        /// <param name="errMsg">
        /// Receives the error message when not deleted.
        /// </param>
        /// <param name="keepFile">
        /// True to delete only the record and keep the file in the folder.
        /// </param>
        /// <returns>
        /// 200 when deleted, 502 when the site has no such file, 504 when deleting failed.
        /// </returns>
        public int DeleteFile(string encodedFileName, ref string errMsg, bool keepFile)
        {
            UploadedFile uploadedFile = GeneralDBAccessor.GetUploadedFileWithEncodedName(this.siteId, encodedFileName);
            if (uploadedFile == null || !keepFile)
            {
                return this.DeleteFile(uploadedFile?.Id ?? 0, ref errMsg);
            }

            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                databaseAccessor.GetTable<UploadedFile>().DeleteAllOnSubmit(databaseAccessor.GetTable<UploadedFile>().Where(file => file.Id == uploadedFile.Id));
                databaseAccessor.SubmitChanges();
                return 200;
            }
        }

        /// <summary>
        /// Writes the file under a new encoded name with the extension and records it; null when
        /// that failed.
        /// </summary>
        private UploadedFile Save(string fileName, string extension, Action<string> write, ref int status, ref string errMsg)
        {
            try
            {
                var uploadedFile = new UploadedFile
                {
                    SiteId = this.siteId,
                    FileName = Path.GetFileName(fileName),
                    EncodedFileName = Guid.NewGuid() + extension.ToLowerInvariant()
                };

                Directory.CreateDirectory(this.directory);
                write(Path.Combine(this.directory, uploadedFile.EncodedFileName));
                using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
                {
                    databaseAccessor.GetTable<UploadedFile>().InsertOnSubmit(uploadedFile);
                    databaseAccessor.SubmitChanges();
                }

                return uploadedFile;
            }
            catch (Exception exception)
            {
                GeneralDBAccessor.InsertException(exception);
                status = 504;
                errMsg = exception.Message;
                return null;
            }
        }
    }
}
