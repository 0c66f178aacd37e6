/*
 * Lists a site's uploaded files for a gallery. The base class asks FileListRetriever for every
 * file of one upload type. The watermark subclass puts a default watermark entry first and then
 * appends the stored watermark files.
 */
using System.Collections.Generic;
using RCWebViewDBLibrary.Database_Accessors;
using RCWebViewDBLibrary.Database_Accessors.FileStorages;
using RCWebViewDBLibrary.Models;
using RCWebViewDBLibrary.Models.FileUploads;

namespace ActiveDirectoryLogin.Components.FileStorage
{
    /// <summary>
    /// Wrapper around a list of ClientFile instances.
    /// </summary>
    public class FilesForGallery
    {
        private readonly FileListRetriever uploadsAccessor;

        public FilesForGallery(IDatabaseAccessor databaseAccessor, int siteId, UploadType uploadType)
        {
            uploadsAccessor = new FileListRetriever(databaseAccessor, siteId);
            this.UploadType = uploadType;
        }

        /// <summary>
        /// This is set once in the constructor and selects which upload type the retriever is asked
        /// for.
        /// </summary>
        protected UploadType UploadType { get; }

        /// <summary>
        /// In its simplest form, call the DB to get the results.
        /// Other classes provide additional information/filtering.
        /// </summary>
        public virtual ClientFile[] GetFilesForGallery()
        {
            return uploadsAccessor.GetAllUploadedFilesOfType(this.UploadType);
        }
    }

    public class WatermarkFilesForGallery : FilesForGallery
    {
        public WatermarkFilesForGallery(IDatabaseAccessor databaseAccessor, int siteId)
            : base(databaseAccessor, siteId, UploadType.Watermark)
        {
            
        }

        public override ClientFile[] GetFilesForGallery()
        {
            // The default watermark always sits at index 0, ahead of the files read from the
            // database.
            List<ClientFile> files = new List<ClientFile>()
            {
                new DefaultWatermarkClientFile()
            };

            // Stored files keep the order the retriever returned them in.
            files.AddRange(base.GetFilesForGallery());

            return files.ToArray();
        }
    }
}
