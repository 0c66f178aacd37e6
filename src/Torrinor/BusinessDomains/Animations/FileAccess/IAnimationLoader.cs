namespace Torrinor.BusinessDomains.Animations.FileAccess
{
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Loads the files of the uploaded HTML animations.
    /// </summary>
    public interface IAnimationLoader
    {
        /// <summary>
        /// The names of the animation's files of the type (the extension, such as js).
        /// </summary>
        Task<IEnumerable<string>> GetUploadedFilesForAnimation(string animationName, string fileType, CancellationToken token);

        /// <summary>
        /// The animation's file.
        /// </summary>
        Task<AnimationFileData> GetFileContentsAsync(string animationName, string fileName, CancellationToken token);
    }
}
