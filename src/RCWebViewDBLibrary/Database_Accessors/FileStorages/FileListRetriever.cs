namespace RCWebViewDBLibrary.Database_Accessors.FileStorages
{
    using System.Linq;
    using RCWebViewDBLibrary.Models;
    using RCWebViewDBLibrary.Models.FileUploads;

    /// <summary>
    /// Lists the files stored for a site.
    /// </summary>
    public class FileListRetriever
    {
        private readonly IDatabaseAccessor databaseAccessor;

        private readonly int siteId;

        public FileListRetriever(IDatabaseAccessor databaseAccessor, int siteId)
        {
            this.databaseAccessor = databaseAccessor;
            this.siteId = siteId;
        }

        /// <summary>
        /// The site's files of the upload type, in the order they were stored.
        /// </summary>
        public ClientFile[] GetAllUploadedFilesOfType(UploadType uploadType)
        {
            return this.databaseAccessor.GetTable<FileStorage>()
                .Where(file => file.SiteId == this.siteId && file.UploadType == (int)uploadType)
                .OrderBy(file => file.Id)
                .AsEnumerable()
                .Select(file => new ClientFile(file))
                .ToArray();
        }
    }
}
