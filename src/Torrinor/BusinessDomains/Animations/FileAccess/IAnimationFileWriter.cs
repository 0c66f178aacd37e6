namespace Torrinor.BusinessDomains.Animations.FileAccess
{
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Writes the files of the uploaded HTML animations.
    /// </summary>
    public interface IAnimationFileWriter
    {
        /// <summary>
        /// Writes the animation's file, replacing what it held.
        /// </summary>
        Task WriteFileAsync(string animationName, string fileName, byte[] contents, CancellationToken token);
    }
}
