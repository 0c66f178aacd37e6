namespace Torrinor.BusinessDomains.Users
{
    /// <summary>
    /// Finds the help files uploaded for the sites.
    /// </summary>
    public interface IUploadedHelpFileAccessor
    {
        /// <summary>
        /// The name under which a file uploaded for the site is stored in the Uploads folder.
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
        string GetEncodedNameForUploadedFile(ISiteIdentity siteIdentity, string fileName);
    }
}
