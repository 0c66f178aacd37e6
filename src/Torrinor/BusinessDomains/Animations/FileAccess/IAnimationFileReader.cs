namespace Torrinor.BusinessDomains.Animations.FileAccess
{
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Reads the files of the uploaded HTML animations.
    /// </summary>
    public interface IAnimationFileReader
    {
        /// <summary>
        /// The names of the animation's files that match the pattern.
        /// </summary>
        IEnumerable<string> GetFileNames(string animationName, string searchPattern);

        /// <summary>
        /// The contents of the animation's file; null when it has no such file.
        /// </summary>
        Task<byte[]> ReadFileAsync(string animationName, string fileName, CancellationToken token);
    }
}
