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
    /// Keeps the files uploaded for a site in a folder of the application: each under a new
    /// encoded name (a GUID and the file's extension), with an UploadedFile row that gives its
    /// original name.
    /// </summary>
    public class FileUpload
    {
        private readonly int siteId;

        private readonly string directory;

        /// <summary>
        /// Initializes a new instance of the <see cref="FileUpload"/> class.
        /// </summary>
        /// <param name="siteId">
        /// The site the files are uploaded for.
        /// </param>
        /// <param name="directory">
        /// The folder the files are kept in.
        /// </param>
        public FileUpload(int siteId, string directory)
        {
            this.siteId = siteId;
            this.directory = directory;
        }

        /// <summary>
        /// Keeps the file as it is.
        /// </summary>
        /// <returns>
        /// The encoded name it is kept under; null when not kept.
        /// </returns>
        public string SaveFile(HttpPostedFileBase file, ref int status, ref string errMSG)
        {
            try
            {
                string encodedFileName = Guid.NewGuid().ToString("N") + Path.GetExtension(file.FileName);
                Directory.CreateDirectory(this.directory);
                file.SaveAs(Path.Combine(this.directory, encodedFileName));
                this.Insert(file.FileName, encodedFileName);

                status = 200;
                errMSG = "Success.";
                return encodedFileName;
            }
            catch (Exception exception)
            {
                LegacyDataAccessor.InsertException(exception);
                status = 500;
                errMSG = exception.Message;
                return null;
            }
        }

        /// <summary>
        /// Keeps the image scaled to the width and height as a PNG file, keeping its aspect
        /// ratio: to fit both when both are given, else to the one given (the other 0).
        /// </summary>
        /// <returns>
        /// <c>{encodeFileName, id}</c>: the encoded name and the id of its UploadedFile row; empty
        /// values when not kept.
        /// </returns>
        public JObject SaveResizedImage(HttpPostedFileBase file, int width, int height, ref int status, ref string errMSG)
        {
            try
            {
                using (var image = (Bitmap)Image.FromStream(file.InputStream))
                {
                    bool byWidth = height <= 0 || (width > 0 && (double)image.Width / width > (double)image.Height / height);
                    using (Bitmap resized = ImageResizer.ResizeImage(ResultBitmap: image, ntargetWidthOrHeight: byWidth ? width : height, strType: byWidth ? "width" : "height"))
                    {
                        string encodedFileName = Guid.NewGuid().ToString("N") + ".png";
                        Directory.CreateDirectory(this.directory);
                        resized.Save(Path.Combine(this.directory, encodedFileName), ImageFormat.Png);
                        UploadedFile uploadedFile = this.Insert(file.FileName, encodedFileName);

                        status = 200;
                        errMSG = "Success.";
                        return new JObject { ["encodeFileName"] = encodedFileName, ["id"] = uploadedFile.Id };
                    }
                }
            }
            catch (Exception exception)
            {
                LegacyDataAccessor.InsertException(exception);
                status = 500;
                errMSG = exception.Message;
                return new JObject { ["encodeFileName"] = string.Empty, ["id"] = 0 };
            }
        }

        /// <summary>
        /// Deletes the site's file with the id of its UploadedFile row.
        /// </summary>
        /// <returns>
        /// 200 when deleted, 502 when the site has no such file.
        /// </returns>
        public int DeleteFile(int fileId, ref string errMSG)
        {
            return this.Delete(file => file.Id == fileId, ref errMSG, false);
        }

        /// <summary>
        /// Deletes the site's file with the encoded name.
        /// </summary>
        /// <param name="encodedFileName">
        /// The encoded name.
        /// </param>
        /// <param name="errMSG">
        /// Receives the error message when not deleted.
        /// </param>
        /// <param name="keepFile">
        /// True to delete only its UploadedFile row and keep the file in the folder.
        /// </param>
        /// <returns>
        /// 200 when deleted, 502 when the site has no such file.
        /// </returns>
        public int DeleteFile(string encodedFileName, ref string errMSG, bool keepFile)
        {
            return this.Delete(file => file.EncodedFileName == encodedFileName, ref errMSG, keepFile);
        }

        private int Delete(System.Linq.Expressions.Expression<Func<UploadedFile, bool>> match, ref string errMSG, bool keepFile)
        {
            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                UploadedFile uploadedFile = databaseAccessor.GetTable<UploadedFile>().Where(file => file.SiteId == this.siteId).FirstOrDefault(match);
                if (uploadedFile == null)
                {
                    errMSG = "File does not exist.";
                    return 502;
                }

                databaseAccessor.GetTable<UploadedFile>().DeleteOnSubmit(uploadedFile);
                databaseAccessor.SubmitChanges();

                string path = Path.Combine(this.directory, uploadedFile.EncodedFileName);
                if (!keepFile && File.Exists(path))
                {
                    File.Delete(path);
                }

                return 200;
            }
        }

        private UploadedFile Insert(string fileName, string encodedFileName)
        {
            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                var uploadedFile = new UploadedFile { SiteId = this.siteId, FileName = Path.GetFileName(fileName), EncodedFileName = encodedFileName };
                databaseAccessor.GetTable<UploadedFile>().InsertOnSubmit(uploadedFile);
                databaseAccessor.SubmitChanges();
                return uploadedFile;
            }
        }
    }
}
