namespace Torrinor.BusinessDomains.Animations.Upload
{
    using System.Collections.Generic;
    using System.IO;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Stores uploaded HTML animations and the files that belong to them.
    /// </summary>
    public interface IAnimationUploader
    {
        /// <summary>
        /// Stores the files of an uploaded RCA package as the animation named as the package;
        /// returns the names of the files stored.
        /// </summary>
        Task<IEnumerable<string>> UploadAnimation(string fileName, MemoryStream fileStream, CancellationToken token);

        /// <summary>
        /// Stores an uploaded file with the animation's files; returns its name.
        /// </summary>
        Task<IEnumerable<string>> UploadFileForAnimation(string animationName, string fileName, MemoryStream fileStream, CancellationToken token);
    }
}
