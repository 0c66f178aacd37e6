namespace RCWebViewDBLibrary.Database_Accessors.FileStorages
{
    using System.IO;
    using RCWebViewDBLibrary.Models;
    using RCWebViewDBLibrary.Models.FileUploads;

    /// <summary>
    /// Stores files of one upload type for a site.
    /// </summary>
    public class FileInserter
    {
        private readonly IDatabaseAccessor databaseAccessor;

        private readonly int siteId;

        private readonly UploadType uploadType;

        public FileInserter(IDatabaseAccessor databaseAccessor, int siteId, UploadType uploadType)
        {
            this.databaseAccessor = databaseAccessor;
            this.siteId = siteId;
            this.uploadType = uploadType;
        }

        /// <summary>
        /// Stores the whole content of the stream under the file name.
        /// </summary>
        /// <returns>
        /// The stored file.
        /// </returns>
        public ClientFile InsertFile(string fileName, MemoryStream fileData, string contentType)
        {
            var file = new FileStorage
            {
                Filename = fileName,
                SiteId = this.siteId,
                UploadType = (int)this.uploadType,
                ContentType = contentType,
                Data = fileData.ToArray()
            };

            this.databaseAccessor.GetTable<FileStorage>().InsertOnSubmit(file);
            this.databaseAccessor.SubmitChanges();

            return new ClientFile(file);
        }
    }
}
