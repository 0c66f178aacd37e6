namespace RCWebViewDBLibrary.Database_Accessors.FileStorages
{
    using System.Linq;
    using RCWebViewDBLibrary.Models;

    /// <summary>
    /// Deletes one stored file.
    /// </summary>
    public class FileDeleter
    {
        private readonly IDatabaseAccessor databaseAccessor;

        private readonly int fileId;

        public FileDeleter(IDatabaseAccessor databaseAccessor, int fileId)
        {
            this.databaseAccessor = databaseAccessor;
            this.fileId = fileId;
        }

        /// <summary>
        /// Deletes the file; nothing happens when there is no such file.
        /// </summary>
        public void DeleteFileFromStorage()
        {
            var files = this.databaseAccessor.GetTable<FileStorage>();
            files.DeleteAllOnSubmit(files.Where(file => file.Id == this.fileId));
            this.databaseAccessor.SubmitChanges();
        }
    }
}
