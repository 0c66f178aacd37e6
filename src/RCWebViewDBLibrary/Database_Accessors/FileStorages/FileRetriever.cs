namespace RCWebViewDBLibrary.Database_Accessors.FileStorages
{
    using System.Linq;
    using RCWebViewDBLibrary.Models;

    /// <summary>
    /// Reads one stored file.
    /// </summary>
    public class FileRetriever
    {
        private readonly IDatabaseAccessor databaseAccessor;

        private readonly int fileId;

        public FileRetriever(IDatabaseAccessor databaseAccessor, int fileId)
        {
            this.databaseAccessor = databaseAccessor;
            this.fileId = fileId;
        }

        /// <summary>
        /// The file with its content; null when there is no such file.
        /// </summary>
        public ClientFile GetFile()
        {
            FileStorage file = this.databaseAccessor.GetTable<FileStorage>().FirstOrDefault(stored => stored.Id == this.fileId);
            return file == null ? null : new ClientFile(file);
        }
    }
}
