namespace Torrinor.DataPersistence.Animations
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using Torrinor.BusinessDomains.Animations.AnimationDetails;
    using Torrinor.BusinessDomains.Animations.FileAccess;
    using Torrinor.CrossCuttingServices.FileIO;

    /// <summary>
    /// Reads the files of the uploaded HTML animations, and when they were last changed, from the
    /// animation folder.
    /// </summary>
    public class AnimationFileReader : IAnimationFileReader, IAnimationModificationDetailsProvider
    {
        private readonly IAnimationPathProvider animationPathProvider;

        private readonly IFileSystemReader fileSystemReader;

        /// <summary>
        /// Initializes a new instance of the <see cref="AnimationFileReader"/> class.
        /// </summary>
        /// <param name="animationPathProvider">
        /// Gives the folder of the animations.
        /// </param>
        /// <param name="fileSystemReader">
        /// Reads the file system.
        /// </param>
        public AnimationFileReader(IAnimationPathProvider animationPathProvider, IFileSystemReader fileSystemReader)
        {
            this.animationPathProvider = animationPathProvider;
            this.fileSystemReader = fileSystemReader;
        }

        /// <summary>
        /// The names of the files in the animation's folder that match the pattern.
        /// </summary>
        public IEnumerable<string> GetFileNames(string animationName, string searchPattern)
        {
            return this.fileSystemReader.GetFiles(this.GetAnimationFolder(animationName), searchPattern).Select(Path.GetFileName).ToList();
        }

        /// <summary>
        /// When the files in the animation's folder were last written, in UTC.
        /// </summary>
        public DateTime GetLastModified(string animationName)
        {
            return this.fileSystemReader.GetFiles(this.GetAnimationFolder(animationName), "*")
                .Select(this.fileSystemReader.GetLastWriteTimeUtc)
                .DefaultIfEmpty()
                .Max();
        }

        /// <summary>
        /// The contents of the file in the animation's folder; null when there is no such file.
        /// </summary>
        public Task<byte[]> ReadFileAsync(string animationName, string fileName, CancellationToken token)
        {
            return this.fileSystemReader.ReadAllBytesAsync(Path.Combine(this.GetAnimationFolder(animationName), fileName), token);
        }

        private string GetAnimationFolder(string animationName)
        {
            return Path.Combine(this.animationPathProvider.AnimationDirectory, animationName);
        }
    }
}
