namespace Torrinor.DataPersistence.FileUploads
{
    using System.Linq;
    using Torrinor.BusinessDomains.Users;

    /// <summary>
    /// Finds the files uploaded for the sites.
    /// </summary>
    public class UploadedFileAccessor : IUploadedHelpFileAccessor
    {
        private readonly UploadedFilesDatabaseContext databaseContext;

        /// <summary>
        /// Initializes a new instance of the <see cref="UploadedFileAccessor"/> class.
        /// </summary>
        /// <param name="databaseContext">
        /// The records of the uploaded files.
        /// </param>
        public UploadedFileAccessor(UploadedFilesDatabaseContext databaseContext)
        {
            this.databaseContext = databaseContext;
        }

        /// <summary>
        /// The name under which a file uploaded for the site is stored in the Uploads folder. The
        /// uploaded name is compared as the database collates (without regard to case).
        /// </summary>
        /// <param name="siteIdentity">
        /// The site.
        /// </param>
        /// <param name="fileName">
        /// The name the file was uploaded with.
        /// </param>
        /// <returns>
        /// The stored file's name, or null when no file of that name was uploaded for the site.
        /// </returns>
        public string GetEncodedNameForUploadedFile(ISiteIdentity siteIdentity, string fileName)
        {
            int siteId = siteIdentity.Id;

            return this.databaseContext.UploadedFiles
                .Where(file => file.SiteId == siteId && file.FileName == fileName)
                .Select(file => file.EncodedFileName)
                .FirstOrDefault();
        }
    }
}
