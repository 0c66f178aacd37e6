namespace Torrinor.DataPersistence.FileUploads
{
    using System.Linq;
    using RCWebViewDBLibrary.Database_Accessors;
    using RCWebViewDBLibrary.Models;

    /// <summary>
    /// The files uploaded for the sites, as the main database records them.
    /// </summary>
    public class UploadedFilesDatabaseContext
    {
        private readonly IDatabaseAccessor databaseAccessor;

        /// <summary>
        /// Initializes a new instance of the <see cref="UploadedFilesDatabaseContext"/> class.
        /// </summary>
        /// <param name="databaseAccessor">
        /// The accessor of the main database.
        /// </param>
        public UploadedFilesDatabaseContext(IDatabaseAccessor databaseAccessor)
        {
            this.databaseAccessor = databaseAccessor;
        }

        /// <summary>
        /// Gets the records of the uploaded files.
        /// </summary>
        public IQueryable<UploadedFile> UploadedFiles
        {
            get
            {
                return this.databaseAccessor.GetTable<UploadedFile>();
            }
        }
    }
}
