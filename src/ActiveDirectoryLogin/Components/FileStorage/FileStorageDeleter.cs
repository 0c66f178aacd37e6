using RCWebViewDBLibrary.Database_Accessors;
using RCWebViewDBLibrary.Database_Accessors.FileStorages;

namespace ActiveDirectoryLogin.Components.FileStorage
{
    /// <summary>
    /// For deleting an image from File Storage
    /// Will call other classes to remove the image from any references.
    /// </summary>
    public abstract class FileStorageDeleter
    {
        private readonly FileDeleter accessor;

        public FileStorageDeleter(IDatabaseAccessor databaseAccessor, int fileId)
        {
            accessor = new FileDeleter(databaseAccessor, fileId);
        }

        /// <summary>
        /// Deletes the stored file; subclasses clear their own references to it first and then call
        /// this.
        /// </summary>
        public virtual void DeleteFile()
        {
            accessor.DeleteFileFromStorage();
        }
    }
}
