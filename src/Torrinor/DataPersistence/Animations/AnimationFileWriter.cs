namespace Torrinor.DataPersistence.Animations
{
    using System.IO;
    using System.Threading;
    using System.Threading.Tasks;
    using Torrinor.BusinessDomains.Animations.FileAccess;
    using Torrinor.CrossCuttingServices.FileIO;

    /// <summary>
    /// Writes the files of the uploaded HTML animations to the animation folder.
    /// </summary>
    public class AnimationFileWriter : IAnimationFileWriter
    {
        private readonly IAnimationPathProvider animationPathProvider;

        private readonly IFileSystemWriter fileSystemWriter;

        /// <summary>
        /// Initializes a new instance of the <see cref="AnimationFileWriter"/> class.
        /// </summary>
        /// <param name="animationPathProvider">
        /// Gives the folder of the animations.
        /// </param>
        /// <param name="fileSystemWriter">
        /// Writes the file system.
        /// </param>
        public AnimationFileWriter(IAnimationPathProvider animationPathProvider, IFileSystemWriter fileSystemWriter)
        {
            this.animationPathProvider = animationPathProvider;
            this.fileSystemWriter = fileSystemWriter;
        }

        /// <summary>
        /// Writes the animation's file in the animation's folder, replacing what it held.
        /// </summary>
        public Task WriteFileAsync(string animationName, string fileName, byte[] contents, CancellationToken token)
        {
            return this.fileSystemWriter.WriteAllBytesAsync(Path.Combine(this.animationPathProvider.AnimationDirectory, animationName, fileName), contents, token);
        }
    }
}
